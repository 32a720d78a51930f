/*
 * Spawns footstep and impact effect prefabs at the footStepPos and impactPos anchors when its
 * public methods are called.
 */
using MoreMountains.Tools;
using UnityEngine;
using Rewired;

public class ParticlesKingController : MonoBehaviour
{
    private int playerID = 0;
    private Player player;
    public GameObject footStepPos;
    public GameObject impactPos;

    public GameObject footStepRun1Left;
    public GameObject footStepRun1Right;
    public GameObject impactPrefab;

    // Start is called before the first frame update
    void Start()
    {
        player = ReInput.players.GetPlayer(playerID);
    }

    public void InstantiateFootStepRun1()
    {
        // Picks the prefab from player 0's raw horizontal axis: positive spawns the right
        // footstep, negative the left one. Exactly zero spawns nothing.
        if (player.GetAxisRaw("Horizontal") > 0)
        {
            Instantiate(footStepRun1Right, footStepPos.transform.position, Quaternion.identity);
        }

        if (player.GetAxisRaw("Horizontal") < 0)
        {
            Instantiate(footStepRun1Left, footStepPos.transform.position, Quaternion.identity);
        }
    }

    public void InstantiateImpact()
    {
        // Spawned with no rotation, at the impact anchor's current world position.
        Instantiate(impactPrefab, impactPos.transform.position, Quaternion.identity);
    }

}
