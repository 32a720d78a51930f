/*
 * Reveals stained-glass pieces recorded in save data and grants rewards whose piece-count
 * thresholds the new pieces reach. Awake restores the saved pieces and counts them in
 * _currentPieces. CheckForNewPieces shows pieces whose save key exists but which are still hidden,
 * then passes the keeper flowchart the new-piece count and whether any reward falls in the new
 * range. GiveRewards plays those rewards and advances the count; it uses the same range only when
 * given the count CheckForNewPieces reported.
 */
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class MirrorOfSoulStainedGlass : MonoBehaviour
{
	private static readonly int AnimatorAppear = Animator.StringToHash("Appear");
	private static readonly int AnimatorPieceOn = Animator.StringToHash("PieceOn");
	
	[SerializeField] private Animator[] pieces;
	[SerializeField] private Reward[] rewards;
	[SerializeField] private Fungus.Flowchart keeperFlowchart;

	[System.Serializable]
	private class Reward
	{
		public int piecesAmount;
		public MMFeedbacks rewardFeedbacks;
	}

	private int _currentPieces;
	
	private void Awake()
	{
		for (int i = 0; i < pieces.Length; i++)
		{
			var x = pieces[i];
			// Piece i reads key StainedGlass{i+1}, so save keys are numbered from 1.
			if (ESAsync.Load($"StainedGlass{i + 1}", false))
			{
				x.gameObject.SetActive(true);
				x.SetBool(AnimatorPieceOn, true);	
				_currentPieces++;
			}
		}
	}

	public void CheckForNewPieces()
	{
		var newPieces = 0;
		bool hasRewardToCollect;
		for (var i = 0; i < pieces.Length; i++)
		{
			var x = pieces[i];
			// Only the key's existence is tested; pieces already shown are skipped by the active
			// check.
			if(!x.gameObject.activeInHierarchy && ESAsync.KeyExists($"StainedGlass{i + 1}"))
			{
				x.gameObject.SetActive(true);
				x.SetTrigger(AnimatorAppear);
				newPieces++;
				ESAsync.Save($"StainedGlass{i+1}", true);
			}
		}
		
		hasRewardToCollect = false;
		var endCurrentPieces = _currentPieces + newPieces;
		// The range excludes the old count and includes the new one: with 2 pieces held and 3 new,
		// thresholds 3, 4 and 5 match but 2 does not.
		foreach (var r in rewards.OrderBy(r => r.piecesAmount)
			         .Where(r => r.piecesAmount > _currentPieces && r.piecesAmount <= endCurrentPieces))
		{
			hasRewardToCollect = true;
		}
		keeperFlowchart.SetBooleanVariable("RewardStatus", hasRewardToCollect);
		keeperFlowchart.SetIntegerVariable("NewPieces", newPieces);
	}

	public void GiveRewards(int newPi)
	{
		var newPieces = newPi;
		var endCurrentPieces = _currentPieces + newPieces;
		foreach (var r in rewards.OrderBy(r => r.piecesAmount)
			         .Where(r => r.piecesAmount > _currentPieces && r.piecesAmount <= endCurrentPieces))
		{
			r.rewardFeedbacks?.PlayFeedbacks();
		}

		// CheckForNewPieces leaves _currentPieces unchanged, so it advances only here.
		_currentPieces = endCurrentPieces;
		ESAsync.Save("StainedGlassCounter", endCurrentPieces);
	}
}
