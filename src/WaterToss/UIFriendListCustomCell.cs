/*
 * One row of the friend list: the friend's name, a profile photo loaded through the shared image
 * cell flow, a separator line, and rank and instruction labels.
 */
using UnityEngine;
using WaterToss;

namespace WaterToss
{
	public class UIFriendListCustomCell : UIImageBaseCustomCell
	{
		private const int	RankNumDigits = 3;
		
		public UILabel friendNameLabel;
		public UIImageButton profileMenuButton;
		public GameObject seperateCellLine;
		public UILabel rankLabel;
		public UILabel instructionLabel;
		
		// 캐싱해서 사용
		private Person _person;

		public Person person
		{
			get { return _person; }
			set
			{
				_person = value;
				if (_person == null)
				{
					return;
				}
				friendNameLabel.text = _person.Name;
			}
		}
		
		public override void UpdateInClipArea()
		{
			base.UpdateInClipArea();
			DownloadImage();
		}
		
		public void ShowSeperateCellLine(bool bShow)
		{
			seperateCellLine.SetActive(bShow);
		}
	
		/// <summary>
		/// Uses the friend's cached profile texture when present; otherwise the base marks the row
		/// as loading and shows its indicator.
		/// </summary>
		protected override void StartLoadImage()
		{
			Texture2D tex = _person.GetProfileTexture();
			if (tex != null)
			{
				SetTextureForce(tex);
				return;
			}
			
			base.StartLoadImage();
		}
		
		/// <summary>
		/// On top of the base checks, a friend must be assigned, since StartLoadImage reads it.
		/// </summary>
		protected override bool IsReadyLoadImage()
		{
			if(base.IsReadyLoadImage() == false)
			{
				return false;
			}
			
			if(_person == null)
			{
				return false;
			}
			
			return true;
		}
	}
}
