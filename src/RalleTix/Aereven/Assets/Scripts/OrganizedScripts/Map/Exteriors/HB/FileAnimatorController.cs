/*
 * Keeps one of five file animators selected through the integer "status". Each HFile method sets
 * its own animator to 1 and resets every other animator to 0, except those whose status is -1,
 * which keep that value. The five methods differ only in which animator they select.
 */
using UnityEngine;

public class FileAnimatorController : MonoBehaviour
{
    [SerializeField] private Animator file1Anim;
    [SerializeField] private Animator file2Anim;
    [SerializeField] private Animator file3Anim;
    [SerializeField] private Animator file4Anim;
    [SerializeField] private Animator file5Anim;

    public void HFile1()
    {
        // The selected animator is set to 1 even when its status was -1.
        file1Anim.SetInteger("status", 1);
        // The -1 check stops the reset from overwriting that value.
        if (file2Anim.GetInteger("status") != -1) {
            file2Anim.SetInteger("status", 0);
        }
        if (file3Anim.GetInteger("status") != -1) {
            file3Anim.SetInteger("status", 0);
        }
        if (file4Anim.GetInteger("status") != -1) {
            file4Anim.SetInteger("status", 0);
        }
        if (file5Anim.GetInteger("status") != -1) {
            file5Anim.SetInteger("status", 0);
        }
    }

    public void HFile2()
    {
        // This mirrors HFile1, with file2 selected.
        file2Anim.SetInteger("status", 1);
        if (file1Anim.GetInteger("status") != -1) {
            file1Anim.SetInteger("status", 0);
        }
        if (file3Anim.GetInteger("status") != -1) {
            file3Anim.SetInteger("status", 0);
        }
        if (file4Anim.GetInteger("status") != -1) {
            file4Anim.SetInteger("status", 0);
        }
        if (file5Anim.GetInteger("status") != -1) {
            file5Anim.SetInteger("status", 0);
        }
    }

    public void HFile3()
    {
        // This mirrors HFile1, with file3 selected.
        file3Anim.SetInteger("status", 1);
        if (file1Anim.GetInteger("status") != -1) {
            file1Anim.SetInteger("status", 0);
        }
        if (file2Anim.GetInteger("status") != -1) {
            file2Anim.SetInteger("status", 0);
        }
        if (file4Anim.GetInteger("status") != -1) {
            file4Anim.SetInteger("status", 0);
        }
        if (file5Anim.GetInteger("status") != -1) {
            file5Anim.SetInteger("status", 0);
        }
    }

    public void HFile4()
    {
        // Example: with statuses 1, 0, -1, 0, 0, calling this gives 0, 0, -1, 1, 0.
        file4Anim.SetInteger("status", 1);
        if (file1Anim.GetInteger("status") != -1) {
            file1Anim.SetInteger("status", 0);
        }
        if (file2Anim.GetInteger("status") != -1) {
            file2Anim.SetInteger("status", 0);
        }
        if (file3Anim.GetInteger("status") != -1) {
            file3Anim.SetInteger("status", 0);
        }
        if (file5Anim.GetInteger("status") != -1) {
            file5Anim.SetInteger("status", 0);
        }
    }

    public void HFile5()
    {
        // This mirrors HFile1, with file5 selected.
        file5Anim.SetInteger("status", 1);
        if (file1Anim.GetInteger("status") != -1) {
            file1Anim.SetInteger("status", 0);
        }
        if (file2Anim.GetInteger("status") != -1) {
            file2Anim.SetInteger("status", 0);
        }
        if (file3Anim.GetInteger("status") != -1) {
            file3Anim.SetInteger("status", 0);
        }
        if (file4Anim.GetInteger("status") != -1) {
            file4Anim.SetInteger("status", 0);
        }
    }
}
