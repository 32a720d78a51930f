/*
 * Tracks three collected pieces, each linked to an engranaje object, for a moving platform. Start
 * restores which engranaje objects are visible from saved keys. CheckEngranajes reads the pickup
 * keys, marks each piece as activated and saves the count in "CLAscensorState". CheckIfCompleted
 * then either sets the platform moving and opens the way back, or runs the "init" dialogue block.
 * NumberOfEngLeft reports how many pieces are still missing, based on the saved count.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;
using Fungus;

public class EngranajeScript : MonoBehaviour
{
    [SerializeField] GameObject engranaje1;
    [SerializeField] GameObject engranaje2;
    [SerializeField] GameObject engranaje3;
    [SerializeField] GameObject toPreviousRoom;
    [SerializeField] GameObject keyActionGameObject;
    [SerializeField] GameObject cuerda;
    [SerializeField] Flowchart flowchart;
    [SerializeField] private GameObject VolumeBlack;

    void Start()
    {
        // On a first visit the key is missing, so the count is saved as 0 and nothing is shown.
        if (ESAsync.KeyExists("CLAscensorState"))
        {
            switch (ESAsync.Load<int>("CLAscensorState", 0))
            {
                // With a saved count of 3, every engranaje and the cuerda are shown without
                // checking each activation key. Counts of 1 and 2 show each piece whose
                // "Activated" key exists. A count of 0 or any other value shows nothing.
                case 3:
                    engranaje1.SetActive(true);
                    engranaje2.SetActive(true);
                    engranaje3.SetActive(true);
                    cuerda.SetActive(true);
                    break;
                case 2:
                    if (ESAsync.KeyExists("CLEngranaje1Activated"))
                    {
                        engranaje1.SetActive(true);
                    }
                    if (ESAsync.KeyExists("CLEngranaje2Activated"))
                    {
                        engranaje2.SetActive(true);
                    }
                    if (ESAsync.KeyExists("CLEngranaje3Activated"))
                    {
                        engranaje3.SetActive(true);
                    }
                    break;
                case 1:
                    if (ESAsync.KeyExists("CLEngranaje1Activated"))
                    {
                        engranaje1.SetActive(true);
                    }
                    if (ESAsync.KeyExists("CLEngranaje2Activated"))
                    {
                        engranaje2.SetActive(true);
                    }
                    if (ESAsync.KeyExists("CLEngranaje3Activated"))
                    {
                        engranaje3.SetActive(true);
                    }
                    break;
            }
        }
        else ESAsync.Save("CLAscensorState", 0);


    }

    public void CheckIfCompleted()
    {
        // This checks the objects' own active state, so it depends on Start or CheckEngranajes
        // having turned them on first.
        if (engranaje1.activeSelf && engranaje2.activeSelf && engranaje3.activeSelf)
        {
            StartMovingAscensor();
            toPreviousRoom.SetActive(true);
            keyActionGameObject.SetActive(false);
        }
        else flowchart.ExecuteBlock("init");


    }

    public bool CheckEngranajes()
    {
        // The count is rebuilt from the pickup keys on every call, so the saved state always
        // equals how many of those keys exist. It does not add to the earlier total.
        int numberEng = 0;
        if (ESAsync.KeyExists("CLEngranaje1"))
        {
            engranaje1.SetActive(true);
            ESAsync.Save("CLEngranaje1Activated", true);
            numberEng += 1;
        }

        if (ESAsync.KeyExists("CLEngranaje2"))
        {
            engranaje2.SetActive(true);
            ESAsync.Save("CLEngranaje2Activated", true);
            numberEng += 1;
        }

        if (ESAsync.KeyExists("CLEngranaje3"))
        {
            engranaje3.SetActive(true);
            ESAsync.Save("CLEngranaje3Activated", true);
            numberEng += 1;
        }

        // The cuerda appears only once all three pieces are present.
        if (numberEng == 3) cuerda.SetActive(true);
        ESAsync.Save("CLAscensorState", numberEng);

        return numberEng == 3;

    }
    void StartMovingAscensor()
    {
        // Needs FreezeKingScript, ActiveRotation and MovingPlatform on this same object. The king
        // is frozen and camera movement is blocked before the platform starts toward path index 0.
        GetComponent<FreezeKingScript>().FreezeKing();
        GetComponent<ActiveRotation>().CanRotation();
        GetComponent<MovingPlatform>().GoToPathIndex(0);
        KingVariables._characterMoveCameraAround.AbilityPermitted = false;
        VolumeBlack.SetActive(true);
    }
    public int NumberOfEngLeft()
    {
        // A saved count of 1 gives 2 left. A missing key loads 0 and gives 3.
        return 3 - ESAsync.Load<int>("CLAscensorState", 0);
    }
}
