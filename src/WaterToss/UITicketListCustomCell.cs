/*
 * Fills one row of a mail list: each setter writes a title and an explanation into two labels,
 * picks an icon sprite for the kind of mail, and stores the mail so the row's picture can come
 * from the mail's sender. Heart mails change their text depending on whether the user info holds a
 * heart-sent time for the sender. Message mails add a list of attached rewards. Permit request
 * mails name the sender and a city. When the row updates in the clip area it calls DownloadImage,
 * and the StartLoadImage override here shows a placeholder or the sender's own texture before
 * falling back to the base loader.
 */
using UnityEngine;
using System;
using Cloud;
using System.Text;

namespace WaterToss
{
    public class UITicketListCustomCell : UIImageBaseCustomCell
    {
        /// <summary>
        /// Sprite names that ChangeItemImage looks up in ItemSprite's atlas; a name the atlas lacks
        /// is not assigned as given.
        /// </summary>
        const string HEART_TYPE = "Icon_Heart";
        const string TICKET_TYPE = "ticket";
        const string LETTER_TYPE = "letter";
        const string GIFT_TYPE = "gift";
        const string GEM_TYPE = "gem1";
        const string CLICK_TYPE = "mileage";
        const string MAGNET_TYPE = "magnet";
        const string VORTEX_TYPE = "vortex";
        const string TIME_TYPE = "clock";
        const string STAR_TYPE = "star";
        const string STAFF_TYPE = "blue_staff";

        public UILabel              titleLabel;     
        public UILabel              ExplainLabel;
        public UIToggle             heartToggler;
        public UISprite             ItemSprite;
        public UISprite             SeperatorSprite;

        /// <summary>
        /// Each of the three setters assigns this field and HeartPerson reads it, so the picture
        /// belongs to whichever mail was set last.
        /// </summary>
        public Mail                 mail;
        
        #region Properties

        /// <summary>
        /// Returns the sender of the current mail, or null when no mail is set; StartLoadImage
        /// chooses its texture from this value.
        /// </summary>
        public Person HeartPerson
        {
            get
            {
                return mail == null ? null : mail.Sender;
            }
        }

        /// <summary>
        /// Reads as true only while the heart toggle is checked; setting it writes straight to the
        /// toggle.
        /// </summary>
        public bool IsOn
        {
            get
            {
                bool tempFlag = true;
                return heartToggler.value == tempFlag;
            }
            set
            {
                heartToggler.value = value;
            }
        }
        #endregion

        #region Unity Functions

        /// <summary>
        /// Rewinds any alpha tween on the toggle's active sprite so the tween starts from its
        /// initial state.
        /// </summary>
        void Start()
        {
            TweenAlpha checkTween = heartToggler.activeSprite.GetComponent<TweenAlpha>();
            if (checkTween != null)
            {
                checkTween.ResetToBeginning();
            }
        }

        #endregion

        #region Set Method
        /// <summary>
        /// The base clip-area update runs first, then DownloadImage is called, which ends up in the
        /// StartLoadImage override below.
        /// </summary>
        public override void UpdateInClipArea()
        {
            base.UpdateInClipArea();
            DownloadImage();
        }

        public void ShowSeperateCellLine(bool isShow)
        {
           SeperatorSprite.gameObject.SetActive(isShow);
        }

        /// <summary>
        /// A null mail or a null sender blanks both labels but still sets the heart icon. Otherwise
        /// the text pair depends on whether a heart-sent time is recorded for the sender's id, and
        /// both formats take the sender's name.
        /// </summary>
        public void SetHeartMail(Mail mail)
        {
           this.mail = mail;
           if (this.mail == null || this.mail.Sender == null)
           {
               titleLabel.text = string.Empty;
               ExplainLabel.text = string.Empty;
           }
           else if (!Model.userInfo.GetHeartSentTime(this.mail.Sender.Id).HasValue)
           {
               titleLabel.text = Model.strings.Format(4146964944, this.mail.Sender.Name);
               ExplainLabel.text = Model.strings.Format(1337602348, this.mail.Sender.Name);
           }
           else
           {
               titleLabel.text = Model.strings.Format(1411406465, this.mail.Sender.Name);
               ExplainLabel.text = Model.strings.Format(3029748058, this.mail.Sender.Name);
           }
           ChangeItemImage(HEART_TYPE);
        }

        public void SetMessageMail(MessageMail messageMail)
        {
            mail = messageMail;
            titleLabel.text = messageMail.Title;
            ExplainLabel.text = messageMail.Description;
            // Counted once and used twice: to decide whether to append the gift list and to pick
            // the icon.
            int giftTypeCount = GetGiftTypeCount(messageMail);

            // The gift list goes on a new line under the description; with no gifts the
            // description stands alone.
            if (giftTypeCount > 0)
            {
                ExplainLabel.text = ExplainLabel.text + "\n" + GetGiftString(messageMail);
            }

            // For example, a mail with only ValueMagnet = 3 gets the magnet sprite, one with both
            // coin and star gets the gift sprite, and one with no rewards gets the letter sprite.
            string spriteName = GetGiftSpriteName(giftTypeCount, messageMail);
            ChangeItemImage(spriteName);
        }

        /// <summary>
        /// stage and its city must be non-null.
        /// </summary>
        public void SetPermitRequestMail(PermitRequestMail mail , MapController.Stage stage)
        {
            // The title is fixed; only the explanation depends on the sender.
            this.mail = mail;
            titleLabel.text = Model.strings.Format(2676459342);

            string cityName = stage.city.name;

            if (this.mail == null || mail.Sender == null)
            {
                ExplainLabel.text = string.Empty;
            }
            else
            {
                ExplainLabel.text = Model.strings.Format(968575032, this.mail.Sender.Name, cityName);
            }

            ChangeItemImage(TICKET_TYPE);
        }

        protected override void StartLoadImage()
        {
            // A null mail, or a mail with no person, shows the NoImage texture.
            if (HeartPerson == null)
            {
                SetTextureForce(Melvezo.Repository.Find<Texture2D>("NoImage"));
                return;
            }

            // A texture the person already holds is applied directly and skips the base loader;
            // only when none is held does loading go through the base class.
            Texture2D cachingImage = HeartPerson.GetProfileTexture();
            if (cachingImage != null)
            {
                SetTextureForce(cachingImage);
                return;
            }
            
            base.StartLoadImage();
        }

        protected override bool IsReadyLoadImage()
        {
            if (base.IsReadyLoadImage() == false) return false;
            return true;
        }

        #endregion

        #region Inner Functional

        /// <summary>
        /// Counts how many of the seven reward fields are positive, not the total of their amounts:
        /// coin 100 and star 2 give 2. Zero or negative values count as absent.
        /// </summary>
        private int GetGiftTypeCount(MessageMail messageMail)
        {
            int giftTypeCount = 0;
            if (messageMail.ValueCoin > 0) giftTypeCount += 1;

            if (messageMail.ValueMileage > 0) giftTypeCount += 1;

            if (messageMail.ValueMagnet > 0) giftTypeCount += 1;

            if (messageMail.ValueDrink > 0) giftTypeCount += 1;

            if (messageMail.ValueClock > 0) giftTypeCount += 1;

            if (messageMail.ValueStar > 0) giftTypeCount += 1;

            if (messageMail.ValueStaff > 0) giftTypeCount += 1;

            return giftTypeCount;
        }

        /// <summary>
        /// Takes the number of entries already written. At zero nothing is prepended, and after an
        /// even count the separator also breaks the line, so entries appear two per line: entry 2
        /// follows ", ", entry 3 follows ",\n", and entry 4 follows ", ".
        /// </summary>
        private string GetSeperator(int giftTypeCount)
        {
            if (giftTypeCount == 0)
            {
                return String.Empty;
            }
            else if (giftTypeCount % 2 == 0)
            {
                return ",\n";
            }
            return ", ";
        }

        /// <summary>
        /// No rewards gives the letter icon and two or more give the gift icon. With exactly one
        /// reward, its own icon is chosen by checking the fields in the same order as
        /// GetGiftTypeCount.
        /// </summary>
        private string GetGiftSpriteName(int giftTypeCount, MessageMail messageMail)
        {
            if (giftTypeCount <= 0)
            {
                return LETTER_TYPE;
            }
            else if (giftTypeCount >= 2)
            {
                return GIFT_TYPE;
            }

            if (messageMail.ValueCoin > 0)
            {
                return GEM_TYPE;
            }
            else if (messageMail.ValueMileage > 0)
            {
                return CLICK_TYPE;
            }
            else if (messageMail.ValueMagnet > 0)
            {
                return MAGNET_TYPE;
            }
            else if (messageMail.ValueDrink > 0)
            {
                return VORTEX_TYPE;
            }
            else if (messageMail.ValueClock > 0)
            {
                return TIME_TYPE;
            }
            else if (messageMail.ValueStar > 0)
            {
                return STAR_TYPE;
            }
            else if (messageMail.ValueStaff > 0)
            {
                return STAFF_TYPE;
            }
            return "null";
        }

        /// <summary>
        /// Builds the reward list in a fixed order (coin, mileage, magnet, drink, clock, star,
        /// staff) and formats each entry from a name and an amount using one shared format id. The
        /// local counter feeds GetSeperator, so separators appear only between entries. Coin and
        /// mileage names come from string ids; the rest come from item names in game data, and the
        /// staff amount uses the bomb item's name.
        /// </summary>
        private string GetGiftString(MessageMail messageMail)
        {
            StringBuilder giftString = new StringBuilder();
            int giftTypeCount = 0;
            if (messageMail.ValueCoin > 0)
            {
                giftString.Append(Model.strings.Format(3407447406, Model.strings.Format(1548969), messageMail.ValueCoin));
                giftTypeCount += 1;
            }

            if (messageMail.ValueMileage > 0)
            {
                giftString.Append(GetSeperator(giftTypeCount));
                giftString.Append(Model.strings.Format(3407447406, Model.strings.Format(2647967174u), messageMail.ValueMileage));
                giftTypeCount += 1;
            }

            if (messageMail.ValueMagnet > 0)
            {
                giftString.Append(GetSeperator(giftTypeCount));
                giftString.Append(Model.strings.Format(3407447406, Model.gameData.itemMagnet.name, messageMail.ValueMagnet));
                giftTypeCount += 1;

            }
            if (messageMail.ValueDrink > 0)
            {
                giftString.Append(GetSeperator(giftTypeCount));
                giftString.Append(Model.strings.Format(3407447406, Model.gameData.itemVortex.name, messageMail.ValueDrink));
                giftTypeCount += 1;
            }
            if (messageMail.ValueClock > 0)
            {
                giftString.Append(GetSeperator(giftTypeCount));
                giftString.Append(Model.strings.Format(3407447406, Model.gameData.itemTime.name, messageMail.ValueClock));
                giftTypeCount += 1;
            }
            if (messageMail.ValueStar > 0)
            {
                giftString.Append(GetSeperator(giftTypeCount));
                giftString.Append(Model.strings.Format(3407447406, Model.gameData.itemStarBonus.name, messageMail.ValueStar));
                giftTypeCount += 1;

            }
            if (messageMail.ValueStaff > 0)
            {
                giftString.Append(GetSeperator(giftTypeCount));
                giftString.Append(Model.strings.Format(3407447406, Model.gameData.itemBomb.name, messageMail.ValueStaff));
                giftTypeCount += 1;

            }

            return giftString.ToString();
        }

        /// <summary>
        /// Checks the atlas before assigning: a name the atlas does not contain is replaced by the
        /// literal sprite name "null". Every setter's icon passes through this check.
        /// </summary>
        private void ChangeItemImage(string spriteName)
        {
            if (ItemSprite.atlas.GetSprite(spriteName) == null)
            {
                ItemSprite.spriteName = "null";
                return;
            }
            ItemSprite.spriteName = spriteName;
        }
        #endregion
    }
}
