using UnityEngine;
using System;
using System.Collections.Generic;
using Melvezo;
using Parse;

namespace WaterToss
{
    /// <summary>
    /// The local player: id, login state, Parse profile, known persons and active friends,
    /// tickets and the EULA acceptance time. Id, EULA time and persons are saved with the storage
    /// file.
    /// </summary>
    public class UserInfo
    {
        public enum Login
        {
            NotYet,
            Progressing,
            Success,
            Faulted,
        }

        public enum Participate
        {
            Referrer,
            Review,
        }

        /// <summary>
        /// Sent by RefreshActiveFriends: who joined and left the active friends, and the new list.
        /// </summary>
        public class ActiveFriendsChanged : MessageBase
        {
            public List<Person> added;
            public List<Person> removed;
            public List<Person> friends;
        }

        public string UserId = string.Empty;
        public string DefaultNickname = "Player";
        public ParseUserInfo Profile;
        public Login LoginState;
        public bool IsOnline;
        public bool FacebookLoggedIn;
        public bool NickNameRequested;
        public bool NickNameReminderPending;
        public bool IsNewDay;
        public int MessageCount;
        public int TicketCount;
        public DateTime EulaAcceptTime = DateTime.MinValue;
        public bool IsFirstLaunch = true;
        // The store-review reward was offered.
        public bool IsReviewOpened;
        // The player said he has no referrer.
        public bool IsPassedReferrer;
        public string FacebookUserName = string.Empty;

        // Unused mails from the last status refresh.
        public List<Mail> Mails = new List<Mail>();
        // Friends' clear records per stage.
        public Dictionary<int, List<StageConciseRecord>> friendsStageClear = new Dictionary<int, List<StageConciseRecord>>();

        // Every person met so far (friends, mail senders, searched users), by user id.
        public Dictionary<string, Person> Persons = new Dictionary<string, Person>();
        public List<Person> ActiveFriends = new List<Person>();
        // Friends who gave a stage permit, with the play count they allow.
        public Dictionary<Person, int> stagePermitTable = new Dictionary<Person, int>();

        /// <summary>
        /// EULA acceptance is kept as a time; DateTime.MinValue, the default, means not yet
        /// accepted.
        /// </summary>
        public bool HasAcceptedEula
        {
            get { return EulaAcceptTime != DateTime.MinValue; }
        }

        /// <summary>
        /// Resets only the per-session state. UserId, tickets, the EULA time, the saved flags,
        /// persons, friends and mails stay as they are.
        /// </summary>
        public void Initialize()
        {
            LoginState = Login.NotYet;
            IsOnline = false;
            FacebookLoggedIn = false;
            NickNameRequested = false;
            NickNameReminderPending = false;
            IsNewDay = false;
            MessageCount = 0;
            Profile = null;
        }

        public bool CanEnableParticipates(Participate participate)
        {
            // Without a profile nothing can be offered.
            if (Profile == null)
            {
                return false;
            }

            switch (participate)
            {
                case Participate.Referrer:
                    // The referrer entry is offered until the player skips it or the profile
                    // records a referrer.
                    return !IsPassedReferrer && !Profile.HasReferrer();
                case Participate.Review:
                    var events = Profile.eventsFlags;
                    // A profile with no event flags has not done the review event yet.
                    return events == null || !events.Contains("Review");
            }
            // Any other value is never enabled.
            return false;
        }

        /// <summary>
        /// When the player last sent a heart to that user, or null.
        /// </summary>
        public DateTime? GetHeartSentTime(string userId)
        {
            if (Profile == null || Profile.heartSentTimes == null)
            {
                return null;
            }
            object time;
            // A missing entry, or one that is not a DateTime, reads as never sent.
            if (!Profile.heartSentTimes.TryGetValue(userId, out time) || !(time is DateTime))
            {
                return null;
            }
            return (DateTime)time;
        }

        public Person AddOrUpdatePerson(ParseObject parseObject)
        {
            string id = parseObject.GetOrDefault<string>("Id");
            Person person;
            // An existing person is updated in place, so references already held in ActiveFriends
            // and stagePermitTable see the new data.
            if (Persons.TryGetValue(id, out person))
            {
                person.UpdateFrom(parseObject);
            }
            else
            {
                person = Person.From(parseObject);
                Persons.Add(id, person);
            }
            return person;
        }

        /// <summary>
        /// The friend code is the user id.
        /// </summary>
        public Person FindFriend(string friendCode)
        {
            // Gives null when no active friend has that id.
            return ActiveFriends.Find(p => p.Id == friendCode);
        }

        public bool IsFacebookFriend(string facebookId)
        {
            // Without this check, a null or empty id could match friends whose Facebook id is also
            // null or empty.
            if (string.IsNullOrEmpty(facebookId))
            {
                return false;
            }
            return ActiveFriends.Exists(p => p.FacebookId == facebookId);
        }

        /// <summary>
        /// Active friends are the known persons listed in the profile's friends and not in its
        /// ignored friends.
        /// </summary>
        public void RefreshActiveFriends(bool notify)
        {
            var friends = new List<Person>();
            if (Profile != null && Profile.friendList != null)
            {
                var ignored = Profile.ignoredFriendList ?? new List<object>();
                foreach (var idObject in Profile.friendList)
                {
                    var id = idObject as string;
                    Person person;
                    // Non-string ids, ignored ids and ids with no known person are skipped, so
                    // persons must be added before this runs.
                    if (id == null || ignored.Contains(id) || !Persons.TryGetValue(id, out person))
                    {
                        continue;
                    }
                    friends.Add(person);
                }
            }

            // Joined and left are found with List.Contains, so they follow Person's equality. The
            // new list replaces ActiveFriends instead of changing it, so an old reference keeps
            // the old members.
            var added = friends.FindAll(p => !ActiveFriends.Contains(p));
            var removed = ActiveFriends.FindAll(p => !friends.Contains(p));
            ActiveFriends = friends;

            if (notify)
            {
                // The message's friends is the same list object as the new ActiveFriends.
                GameSystem.Dispatch(new ActiveFriendsChanged { added = added, removed = removed, friends = friends });
            }
        }

        public void Serialize(XMLOutStream xmlOut)
        {
            xmlOut.Start("User");
            xmlOut.Attribute("UserId", UserId);
            // Written as the number from ToBinary, which also holds the DateTime's kind.
            xmlOut.Attribute("EulaAcceptTime", EulaAcceptTime.ToBinary().ToString());
            xmlOut.Attribute("TicketCount", TicketCount);
            xmlOut.Attribute("IsFirstLaunch", IsFirstLaunch);
            xmlOut.Attribute("FacebookUserName", FacebookUserName);
            xmlOut.Attribute("IsReviewOpened", IsReviewOpened);
            xmlOut.Attribute("IsPassedReferrer", IsPassedReferrer);
            xmlOut.Start("Persons");
            foreach (var pair in Persons)
            {
                pair.Value.Serialize(xmlOut);
            }
            xmlOut.End();
            xmlOut.End();
        }

        public void Deserialize(XMLInStream xmlIn)
        {
            // A file without a User element leaves every field as it is.
            if (!xmlIn.Has("User"))
            {
                return;
            }

            xmlIn.Start("User");
            xmlIn.AttributeOptional("UserId", ref UserId);
            EulaAcceptTime = GameInfo.ReadTime(xmlIn, "EulaAcceptTime", EulaAcceptTime);
            xmlIn.AttributeOptional("TicketCount", ref TicketCount);
            xmlIn.AttributeOptional("IsFirstLaunch", ref IsFirstLaunch);
            xmlIn.AttributeOptional("FacebookUserName", ref FacebookUserName);
            xmlIn.AttributeOptional("IsReviewOpened", ref IsReviewOpened);
            xmlIn.AttributeOptional("IsPassedReferrer", ref IsPassedReferrer);

            // Known persons are replaced by those in the file, not merged, and none are kept when
            // Persons is absent. A repeated id keeps the last one read. ActiveFriends still holds
            // the old Person objects until RefreshActiveFriends runs.
            Persons.Clear();
            if (xmlIn.Has("Persons"))
            {
                xmlIn.Start("Persons");
                foreach (var child in xmlIn.SubStreamList)
                {
                    var person = Person.Deserialize(child);
                    Persons[person.Id] = person;
                }
                xmlIn.End();
            }
            xmlIn.End();
        }
    }
}
