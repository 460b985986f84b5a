using System;
using Parse;
using WaterToss;

/// <summary>
/// A mail in the player's mail box, as the server sends it (QueryStatusEx "Mails"). The sender is
/// looked up among the persons the player knows; accepting mails goes through UseMessages.
/// </summary>
public class Mail
{
    public string objectId;
    public Person Sender;
    public DateTime ExpireTime;

    /// <summary>
    /// The mail of the record's "Type": "Heart", "Permit" (a permit request), otherwise a message.
    /// </summary>
    public static Mail From(ParseObject parseObject)
    {
        Mail mail;
        switch (parseObject.GetOrDefault<string>("Type"))
        {
            case "Heart":
                mail = new HeartMail();
                break;
            case "Permit":
                mail = new PermitRequestMail { StageID = parseObject.GetOrDefault<int>("Stage") };
                break;
            default:
                mail = new MessageMail
                {
                    Title = parseObject.GetOrDefault<string>("Title"),
                    Description = parseObject.GetOrDefault<string>("Description"),
                    HasRead = parseObject.GetOrDefault<bool>("HasRead"),
                    ValueCoin = parseObject.GetOrDefault<int>("Coin"),
                    ValueMileage = parseObject.GetOrDefault<int>("Mileage"),
                    ValueMagnet = parseObject.GetOrDefault<int>("Magnet"),
                    ValueDrink = parseObject.GetOrDefault<int>("Drink"),
                    ValueClock = parseObject.GetOrDefault<int>("Clock"),
                    ValueStar = parseObject.GetOrDefault<int>("Star"),
                    ValueStaff = parseObject.GetOrDefault<int>("Staff"),
                };
                break;
        }

        mail.objectId = parseObject.GetOrDefault<string>("Id");
        mail.ExpireTime = parseObject.GetOrDefault<DateTime>("ExpireTime");

        Person sender;
        string senderId = parseObject.GetOrDefault<string>("From");
        if (senderId != null && Model.userInfo.Persons.TryGetValue(senderId, out sender))
        {
            mail.Sender = sender;
        }
        return mail;
    }
}

/// <summary>
/// A heart from a friend: accepting it adds one heart.
/// </summary>
public class HeartMail : Mail
{
}

/// <summary>
/// A friend asks for a permit to pass the ticket point of StageID; accepting it grants the permit.
/// </summary>
public class PermitRequestMail : Mail
{
    public int StageID;
}

/// <summary>
/// A notice with a title and text that may carry gifts (cash, mileage and items).
/// </summary>
public class MessageMail : Mail
{
    public string Title;
    public string Description;
    public bool HasRead;
    public int ValueCoin;
    public int ValueMileage;
    public int ValueMagnet;
    public int ValueDrink;
    public int ValueClock;
    public int ValueStar;
    public int ValueStaff;
}
