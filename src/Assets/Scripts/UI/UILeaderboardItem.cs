/*
 * Fills one leaderboard row from a LeaderboardDataEntry with a 1-based rank, the nickname and the
 * score shown as a time. The row is highlighted when the nickname matches the logged-in player,
 * and each extra field reads its additionalData slot and renders it in its chosen format.
 */
using System;
using System.Globalization;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UILeaderboardItem : MonoBehaviour
{
    [SerializeField] private TMP_Text rankText;
    [SerializeField] private TMP_Text playerNameText;
    [SerializeField] private TMP_Text scoreText;
    [SerializeField] private AdditionalField[] additionalFields = { };

    [SerializeField] private Image backGroundImage;
    [SerializeField] private Image rightImage;
    public LeaderboardDataEntry DataEntry { get; private set; }

    public void Initialize(LeaderboardDataEntry dataEntry, bool isPlayer = false)
    {
        DataEntry = dataEntry;

        rankText.text = $"{dataEntry.rank + 1}";

        playerNameText.text = dataEntry.nickName;

        // The score is in hundredths of a second, with the sign ignored. For example, 12345 gives
        // 123.45 s, which is 2 minutes, 3 seconds and 45 hundredths, shown as 02:03.45.
        float totalSeconds = Mathf.Abs(dataEntry.score) / 100f;
        float minutes = Mathf.FloorToInt(totalSeconds / 60);
        float seconds = Mathf.FloorToInt(totalSeconds % 60);
        float milliseconds = Mathf.RoundToInt((totalSeconds % 1) * 100);

        scoreText.text = string.Format("{0:00}:{1:00}.{2:00}", minutes, seconds, milliseconds);

        if (dataEntry.nickName == PlayFabManager.Instance.GetLoggedPlayerNickName())
        {
            backGroundImage.color = new Color32(218, 124, 255, 255);
        }
        
        foreach (var field in additionalFields)
        {
            switch (field.format)
            {
                case FieldFormat.Integer:
                    field.text.text = $"{dataEntry.additionalData[field.index]}";
                    break;
                case FieldFormat.UnsignedInteger:
                    // Reuses the int's bits as a uint, so -1 shows 4294967295.
                    field.text.text = $"{BitConverter.ToUInt32(BitConverter.GetBytes(dataEntry.additionalData[field.index]))}";
                    break;
                case FieldFormat.Float:
                    // Reinterprets the raw bits as a float, so the stored int must hold the
                    // float's bit pattern.
                    field.text.text = $"{BitConverter.Int32BitsToSingle(dataEntry.additionalData[field.index])}";
                    break;
                case FieldFormat.Bool:
                    // Reads only the first byte of the int in platform byte order. On
                    // little-endian platforms that is the low byte, so 1 shows True and 256 shows
                    // False.
                    field.text.text = $"{BitConverter.ToBoolean(BitConverter.GetBytes(dataEntry.additionalData[field.index]))}";
                    break;
                case FieldFormat.TimeFromSeconds:
                    TimeSpan t = TimeSpan.FromSeconds(dataEntry.additionalData[field.index]);
                    // Hours come from TotalHours and don't wrap at a day, so 90000 seconds shows
                    // 25:00:00.
                    field.text.text = $"{(int)t.TotalHours:00}:{t.Minutes:00}:{t.Seconds:00}";
                    break;
                case FieldFormat.EpochDateFromSeconds:
                    DateTimeOffset d = DateTimeOffset.FromUnixTimeSeconds(dataEntry.additionalData[field.index]);
                    // Treats the value as Unix seconds and shows the UTC date in the current
                    // culture's short date pattern.
                    field.text.text = d.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    break;
            }
        }
    }

    [Serializable]
    public struct AdditionalField
    {
        public int index;
        public FieldFormat format;
        public TMP_Text text;
    }

    public enum FieldFormat
    {
        Integer,
        UnsignedInteger,
        Float,
        Bool,
        TimeFromSeconds,
        EpochDateFromSeconds,
    }
}
