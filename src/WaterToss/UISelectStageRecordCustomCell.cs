/*
 * Shows one friend's stage record: a rank with a border sized to the rank text, the time as
 * minutes and seconds, a name, and a profile photo loaded only for players found among the
 * friends.
 */
using UnityEngine;
using WaterToss;

namespace WaterToss
{
	public class UISelectStageRecordCustomCell : UIImageBaseCustomCell
	{
		public UILabel rankLabel;
		public UILabel recordLabel;
		public UILabel friendNameLabel;
		public UISprite border;
		public bool isNowPlayer;
		
		private StageConciseRecord _record;
		private Person _person;
	
		public StageConciseRecord record
		{
			get
			{
				return _record;
			}
			set
			{
				// The record must not be null. Players not found among the friends get a blank name
				// and no photo.
				_record = value;

				_person = Model.userInfo.FindFriend(_record.Id);
			
				// Score is treated as seconds: 125.7 gives 2 minutes and 5 seconds, shown as
				// 02:05, with the fraction dropped.
				int min = (int)(_record.Score/60);
				int sec = (int)(_record.Score - (min * 60));
				recordLabel.text = string.Format("{0:00}:{1:00}", min, sec);
				
				if(_person != null)
				{
					friendNameLabel.text = (_person as Person).Name;
				}
				else
				{
					friendNameLabel.text = string.Empty;
				}
			}
		}
		
		public int rank
		{
			set
			{
				rankLabel.text = value.ToString();
				// Keeps the border 20 units wider than the rendered rank text.
				border.width = (int)rankLabel.localSize.x + 20;
			}
		}
		
		public override void UpdateInClipArea()
		{
			base.UpdateInClipArea();
			DownloadImage();
		}
		
		protected override void StartLoadImage()
		{
			Texture2D tex = (_person as Person).GetProfileTexture();
			if (tex != null)
			{
				SetTextureForce(tex);
				return;
			}
			
			base.StartLoadImage();
		}
		
		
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
