/*
 * Fills one clan-rating row from a rating record and its 1-based place.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows
{
	public class ClanRatingEntry : MonoBehaviour
	{
		public Text Tag;

		public Text Name;

		public Text Place;

		public Text Score;

		public Text Members;

		public Image Crown;

		public void UpdateData(int place, ClanRatingsPacket.ClanRatingStruct rating)
		{
			// Only the first-place row shows the crown.
			Crown.gameObject.SetActive(place == 1);
			Place.text = place.ToString();
			Tag.text = rating.shortName;
			Name.text = rating.longName;
			Score.text = rating.score.ToString();
			Members.text = rating.membersCount.ToString();
		}
	}
}
