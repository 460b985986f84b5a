/*
 * Holds one player's profile: Id, best stage, display name and portrait texture. Instances come
 * only from Nana, From (a Parse record passed through UpdateFrom) or Deserialize, because the
 * constructor is private. Serialize and Deserialize round-trip the same four XML attributes.
 * GetProfileTexture loads the portrait lazily and caches it. When it must download,
 * DownloadFinished stores the result and dispatches a ProfileLoaded message, so callers should ask
 * again after that message.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using WaterToss;
using Parse;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melvezo;

public class Person
{
	public const string NANA_ID = "321654987";
	public string Id;
	public int MaxStage;

    private string privateProfileUrl;
    string name;
	string defaultName;
    bool isDownloadingPhoto;
	Texture2D photoTexture;
    static Person nana;
    string profileUrl;

    public string FacebookId
    {
        get { return privateProfileUrl; }
        set
        {
            privateProfileUrl = value;
            if (!string.IsNullOrEmpty(privateProfileUrl))
            {
                // Each non-empty FacebookId is turned into a 120x120 picture URL.
                // GetProfileTexture later downloads from that URL.
                profileUrl = FBController.FullPictureUrl(privateProfileUrl, 120, 120);
            }
            else
            {
                profileUrl = string.Empty;
            }
        }
    }

    public string ProfileUrl
    {
        get { return profileUrl; }
        private set { profileUrl = value; }
    }

	public string DefaultName
	{
		get { return defaultName; }
		set
		{
			defaultName = value;
			// A non-empty stored name is shown unescaped. Otherwise the shown name comes from Id,
			// so Id must be set before this setter runs.
			if ( ! string.IsNullOrEmpty(defaultName))
			{
				Name = Helper.Unescape(defaultName);
			}
			else
			{
				if (string.IsNullOrEmpty(Id) || 6 > Id.Length)
				{
					Name = Model.userInfo.DefaultNickname;
				}
				else
				{
					// Formats the first six digits of the Id, e.g. Id "123456789" gives
					// "123,456,***". Ids shorter than six characters use the default nickname
					// instead.
					string lastSix = Id.Substring(0, 3) + ',' + Id.Substring(3, 3) + ",***";
					Name = lastSix;
				}
			}
		}
	}
	public string Name
	{
        get { return name; }
        private set { name = value; }
	}

    Person()
    {        
    }

    public static Person Nana()
    {
        // Created on first call and reused after that, so every caller shares one instance.
        if (null == nana)
        {
            nana = new Person
            {
                Id = NANA_ID,
				DefaultName = "나나"
            };
        }

        return nana;
    }

    public static Person From(ParseObject parseObject)
    {
        Person person = new Person();
        
		// Id is set before UpdateFrom, because UpdateFrom refuses records whose Id differs from
		// this.Id.
		person.Id = parseObject.GetOrDefault<string>("Id");
        person.UpdateFrom(parseObject);

        return person;
    }
    
    public void Serialize(XMLOutStream xmlOut)
    {
        xmlOut.Start("Person");

        xmlOut.Attribute("Id", Id);
        xmlOut.Attribute("FacebookId", FacebookId);
        xmlOut.Attribute("MaxStage", MaxStage);
        xmlOut.Attribute("Name", DefaultName);

        xmlOut.End();
    }

    public static Person Deserialize(XMLInStream xmlIn)
    {
        Person person = new Person();
        xmlIn.Attribute("Id", out person.Id);
		xmlIn.AttributeOptional("FacebookId", ref person.privateProfileUrl);
		xmlIn.AttributeOptional("MaxStage", ref person.MaxStage);
        // Assigning to the field and then through the setter fills defaultName first and then
        // derives Name from it. The FacebookId line does the same for profileUrl.
        xmlIn.Attribute("Name", out person.defaultName);
        person.DefaultName = person.defaultName;
        person.FacebookId = person.privateProfileUrl;

        return person;
    }

    public void UpdateFrom(ParseObject parseObject)
    {
        string t = parseObject.GetOrDefault<string>("Id");
        // A mismatched record is logged and ignored, and no fields change.
        if (Id != t)
        {
            Debug.LogError("Person.UpdateFrom(): Id is different: " + Id + " / " + t);
            return;
        }

        Dictionary<string, object> pms = parseObject.GetOrDefault<Dictionary<string, object>>("MaxStage");
        // A record without the MaxStage dictionary or its "Stage" key counts as stage 0.
        MaxStage = pms == null ? 0 : Convert.ToInt32(pms.GetOrDefault("Stage"));
        DefaultName = parseObject.GetOrDefault<string>("Name");

        string previousProfileUrl = ProfileUrl;

        FacebookId = parseObject.GetOrDefault<string>("FacebookId");

        // A new picture URL drops the cached texture, so the next GetProfileTexture call fetches
        // the new photo.
        if (previousProfileUrl != ProfileUrl)
        {
            photoTexture = null;
        }
    }

    public Texture2D GetProfileTexture()
    {
        if (null != photoTexture)
        {
            return photoTexture;
        }

        if (Id == NANA_ID)
        {
            photoTexture = Repository.Find<Texture2D>("Nana_Portrait");
            return photoTexture;
        }

        if (string.IsNullOrEmpty(ProfileUrl))
        {
            photoTexture = CatTexture(Id);
            return photoTexture;
        }

        // While a download is pending, photoTexture stays null and is returned as null. The flag
        // stops a second request from being dispatched for the same person.
        if (!isDownloadingPhoto)
        {
            isDownloadingPhoto = true;

            var request = new WebModule.DownloadRequest
            {
                Url = ProfileUrl,
                FileName = Id + ".png",
                Listeners = new WebModule.DownloadRequest.Callback(DownloadFinished)
            };
            GameSystem.Dispatch(request);
        }

        return photoTexture;
    }

    void DownloadFinished(bool okay, WWW www)
    {
        // Failed downloads store the NoImage texture. That means later calls return it from the
        // cache rather than retrying.
        isDownloadingPhoto = false;

        if (okay)
        {
            photoTexture = www.textureNonReadable;
        }
        else
        {
            photoTexture = Repository.Find<Texture2D>("NoImage");
        }

        ProfileLoaded complete = new ProfileLoaded { Person = this };
        GameSystem.Dispatch(complete);
    }

    public class ProfileLoaded : MessageBase
    {
        public Person Person;
    }

    private Texture2D CatTexture(string profileUrl)
    {
        if (!string.IsNullOrEmpty(profileUrl))
        {
            // Masking the sign bit keeps the hash non-negative, so key falls in 1..10. For
            // example, a hash ending in 2 gives key 3, which loads "Cat_03".
            int key = (profileUrl.GetHashCode() & 0x7FFFFFFF) % 10 + 1;
            return Repository.Find<Texture2D>(string.Format("Cat_{0:D2}", key));
        }
        else
        {
            return Repository.Find<Texture2D>("NoImage");
        }
    }
}
