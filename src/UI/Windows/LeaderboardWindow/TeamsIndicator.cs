/*
 * Draws a three-team pie chart from GameBoard.TeamMass, refreshing every 0.2 s while the object is
 * enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.LeaderboardWindow
{
    public class TeamsIndicator : MonoBehaviour
    {
        public Image[] teams;

        void OnEnable()
        {
            StartCoroutine(Refresh());
        }

        private IEnumerator Refresh()
        {
            while (true)
            {
                // Adding 0.01 keeps the division finite when all masses are zero. Each slice fills
                // its share and is rotated to start where the earlier slices end. For example,
                // masses 50, 30 and 20 rotate team 1 by about -180° and team 2 by about -288°.
                float sumMass = GameBoard.TeamMass[0] + GameBoard.TeamMass[1] + GameBoard.TeamMass[2] + 0.01f;
                float percent0 = GameBoard.TeamMass[0] / sumMass;
                float percent1 = GameBoard.TeamMass[1] / sumMass;
                float percent2 = GameBoard.TeamMass[2] / sumMass;

                teams[0].fillAmount = percent0;
                teams[1].fillAmount = percent1;
                teams[2].fillAmount = percent2;
                teams[1].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -360 * percent0));
                teams[2].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -360 * (percent0 + percent1)));

                yield return new WaitForSeconds(.2f);
            }
        }
    }
}
