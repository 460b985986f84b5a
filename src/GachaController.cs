using Melvezo;
using WaterToss;
using static WaterToss.GameInfo;

/// <summary>
/// Draws gachas on the server: the daily gacha (gacha01, once a day) and the mileage gacha
/// (gacha02, paid with mileage). The prize goes into the model and the draw window shows it.
/// </summary>
public class GachaController : Melvezo.Module
{
    /// <summary>
    /// The server said at log-in that today's daily gacha is still there.
    /// </summary>
    public bool HasDailyGacha { get; private set; }

    public bool IsEnableNormalGacha
    {
        get { return HasDailyGacha; }
    }

    /// <summary>
    /// How many mileage gachas the mileage pays for.
    /// </summary>
    public int GetMileageGachaCount()
    {
        ShopItemInfo info = Model.shopInfo.Gacha02Item;
        if (info == null || info.Price <= 0)
            return 0;

        return Model.gameInfo.mileage / (int)info.Price;
    }

    public bool HasMileageGacha()
    {
        return GetMileageGachaCount() > 0;
    }

    public bool IsEnableMileageGacha()
    {
        return HasMileageGacha();
    }

    [Handler]
    void Handler_LoginController_LoginFinished(LoginController.LoginFinished message)
    {
        HasDailyGacha = false;
        if (!message.Succeeded)
            return;

        // Only asks whether the daily gacha is there; nothing is drawn.
        Cloud.TryGacha.CallAsync(ShopInfo.ID_GACHA_01, true);
    }

    [Handler]
    void Handler_PurchaseItemUIController_TryGacha(PurchaseItemUIController.TryGacha message)
    {
        Cloud.TryGacha.CallAsync(message.identifier, false);
    }

    [Handler]
    void Handler_TryGacha_Response(Cloud.TryGacha.Response response)
    {
        bool succeeded = !response.exception && response.code == 0;

        if (response.Request.checkOnly)
        {
            HasDailyGacha = succeeded;
            return;
        }

        if (succeeded)
        {
            if (response.Request.gachaId == ShopInfo.ID_GACHA_01)
                HasDailyGacha = false;

            GameInfo gameInfo = Model.gameInfo;
            gameInfo.SpendMileage(response.Request.gachaId);
            gameInfo.cash = response.cash;
            GainPrize(response.type, response.id, response.count);

            GameSystem.Dispatch(new StorageController.RequestSave());
        }

        // Closes the purchase window and reports a failure as a purchase failure.
        ParseController.ItemPurchased purchased = new ParseController.ItemPurchased();
        purchased.isServerContactSucceeded = succeeded;
        purchased.parseErrorCode = response.code;
        purchased.productId = response.Request.gachaId;
        GameSystem.Dispatch(purchased);

        if (succeeded)
        {
            GachaUIController.OpenGachaWindow open = new GachaUIController.OpenGachaWindow();
            open.PrizeType = response.type;
            open.PrizeId = response.id;
            open.PrizeAmount = response.count;
            GameSystem.Dispatch(open);
        }
    }

    void GainPrize(string type, string id, int count)
    {
        GameInfo gameInfo = Model.gameInfo;

        if (type == "collection")
        {
            int collectionId = System.Convert.ToInt32(id);
            gameInfo.AddCollection(collectionId, count);
            GameData.Collection collection;
            if (Model.gameData.dictCollection.TryGetValue(collectionId, out collection))
                GameSystem.Dispatch(new WaterTank.CollectionAchieved { collection = collection });
        }
        else if (type == "item")
        {
            int itemId = Model.gameData.ItemServerNameToId(id);
            if (!Model.gameData.dictItem.ContainsKey(itemId))
                return;

            ItemInfo prev;
            gameInfo.items.TryGetValue(itemId, out prev);
            gameInfo.AddOrUpdate(itemId, new ItemInfo((prev != null ? prev.Count : 0) + count));
        }
    }
}
