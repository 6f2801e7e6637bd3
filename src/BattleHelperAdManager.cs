using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
 
 
public class BattleHelperAdManager : MonoBehaviour
{
    public static bool FreeVersion = true;
 
    public void Start()
    {
        StartCoroutine(StartRoutine());
    }
 
    IEnumerator StartRoutine()
    {
        // Polls once per frame until the ad service reports ready, so the 30-minute countdown only
        // begins after readiness, not at scene start.
        while (!Advertisement.IsReady())
        {
            yield return null;
        }
        while (true)
        {
            // Ads will appear every 30 minutes.
            yield return new WaitForSecondsRealtime(1800f);
            //Make sure not to show over the top of an already playing ad.
            while (Advertisement.isShowing)
            {
                yield return null;
            }
            // Checked on each cycle, so clearing FreeVersion stops later ads without stopping the
            // loop.
            if (FreeVersion)
            {
                ShowOptions options = new ShowOptions();
                Advertisement.Show();
            }
        }
    }
}
