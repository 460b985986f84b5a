using UnityEngine;
using System;
using System.Collections.Generic;
using Parse;
using Melvezo;

/// <summary>
/// One shop product as sent by Parse and cached in local storage.
/// </summary>
public class ShopItemInfo
{
    public string Id;
    public string Name;
    public string Description;
    public string StoreId;
    public string Purchase;
    public float Price;
    public string Currency;
    public string Type;
    public int AddCount;
    public bool Unique;
    public int SortIndex;
    public int Category;
    public int DiscountPercent;
    public string ImageKey
    {
        get
        {            
            // Missing keys come back as the literal text "null", so string comparisons such as
            // GetItemList can match on it.
            return imageKey ?? "null";
        }
        set
        {
            imageKey = value;
        }
    }
    string imageKey;

    public DateTime SaleBegin;
    public DateTime SaleEnd;

    /// <summary>
    /// An unset SaleBegin (DateTime.MinValue) means the item has no sale window. SaleEnd is not
    /// checked here.
    /// </summary>
    public bool HasSalePeriod
    {
        get { return this.SaleBegin != DateTime.MinValue; }
    }

    public static ShopItemInfo From(ParseObject parseObject)
    {
        return new ShopItemInfo
        {
            Id = parseObject.GetOrDefault<string>("Id"),
            Name = parseObject.GetOrDefault<string>("Name"),
            Description = parseObject.GetOrDefault<string>("Description"),
            StoreId = parseObject.GetOrDefault<string>("StoreId"),
            Purchase = parseObject.GetOrDefault<string>("Purchase"),
            Price = parseObject.GetOrDefault<float>("Price"),
            Currency = parseObject.GetOrDefault<string>("Currency"),
            Type = parseObject.GetOrDefault<string>("Type"),
            AddCount = parseObject.GetOrDefault<int>("AddCount"),
            Unique = parseObject.GetOrDefault<bool>("Unique"),
            SortIndex = parseObject.GetOrDefault<int>("SortIndex"),
            Category = parseObject.GetOrDefault<int>("Category"),
            DiscountPercent = parseObject.GetOrDefault<int>("DiscountPercent"),
            ImageKey = parseObject.GetOrDefault<string>("ImageKey"),
            SaleBegin = parseObject.GetOrDefault<DateTime>("SaleBegin"),
            SaleEnd = parseObject.GetOrDefault<DateTime>("SaleEnd"),
        };
    }
}

namespace WaterToss
{
    public class ShopInfo
    {
        public const string STORE_GOOGLE = "google";
        public const string STORE_APPLE = "apple";

        public const string TYPE_CASH = "cash";
        public const string TYPE_MILEAGE = "mileage";

        public const int CAT_SPECIAL = 0;
        public const int CAT_PACKAGE = 1;
        public const int CAT_MILEAGE = 2;

        public const string ID_UNLIMIT_AVAILABLE = "unlimit";
        public const string ID_PERMIT = "permit";
        public const string ID_HEART = "heart";
        public const string ID_GACHA_01 = "gacha01";
        public const string ID_GACHA_02 = "gacha02";

        public Dictionary<string, ShopItemInfo> items = new Dictionary<string, ShopItemInfo>();

        /// <summary>
        /// Copies every item into a new list ordered by SortIndex. List.Sort is not stable, so
        /// items with equal SortIndex may come back in any order.
        /// </summary>
        public List<ShopItemInfo> ShopItemList
        {
            get
            {
                List<ShopItemInfo> productList = new List<ShopItemInfo>();

                foreach (KeyValuePair<string, ShopItemInfo> pair in items)
                {
                    productList.Add(pair.Value);
                }

                productList.Sort(delegate(ShopItemInfo x, ShopItemInfo y)
                {
                    return x.SortIndex.CompareTo(y.SortIndex);
                });

                return productList;
            }
        }

        /// <summary>
        /// The package category (1) with the unlimit item appended after sorting, so it always
        /// comes last.
        /// </summary>
        public List<ShopItemInfo> PaymentItemList
        {
            get
            {
                List<ShopItemInfo> itemList = GetItemListFromCategory(1);
                if (null != UnlimitedAvailableItem)
                {
                    itemList.Add(UnlimitedAvailableItem);
                }

                return itemList;
            }
        }

        public ShopItemInfo UnlimitedAvailableItem
        {
            get { return items.GetOrDefault(ID_UNLIMIT_AVAILABLE); }
        }

        public ShopItemInfo PermitItem
        {
            get { return items.GetOrDefault(ID_PERMIT); }
        }

        public ShopItemInfo HeartItem
        {
            get { return items.GetOrDefault(ID_HEART); }
        }

        public ShopItemInfo Gacha01Item
        {
            get { return items.GetOrDefault(ID_GACHA_01); }
        }

        public ShopItemInfo Gacha02Item
        {
            get { return items.GetOrDefault(ID_GACHA_02); }
        }

        /// <summary>
        /// A linear scan; returns the first match in dictionary order, or null.
        /// </summary>
        public ShopItemInfo FindByItemId(string key)
        {
            foreach (KeyValuePair<string, ShopItemInfo> pair in items)
            {
                if (pair.Value.Id == key)
                {
                    return pair.Value;
                }
            }

            return null;
        }

        public ShopItemInfo FindByStoreId(string key)
        {
            foreach (KeyValuePair<string, ShopItemInfo> pair in items)
            {
                if (pair.Value.StoreId == key)
                {
                    return pair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Of all items with this type, returns the one with the smallest Id, or null if none
        /// match.
        /// </summary>
        public ShopItemInfo FindByType(string type)
        {
            List<ShopItemInfo> itemList = new List<ShopItemInfo>();

            foreach (KeyValuePair<string, ShopItemInfo> pair in items)
            {
                if (pair.Value.Type == type)
                {
                    itemList.Add(pair.Value);
                }
            }

            if (0 == itemList.Count)
            {
                return null;
            }

            itemList.Sort(delegate(ShopItemInfo x, ShopItemInfo y)
            {
                return x.Id.CompareTo(y.Id);
            });

            return itemList[0];
        }

        public void Deserialize(XMLInStream xmlIn)
        {
            DeserializeShopInfoList(xmlIn);
        }

        public void Serialize(XMLOutStream xmlOut)
        {
            SerializeShopInfoList(xmlOut);
        }

        public List<ShopItemInfo> GetItemListFromCategory(int category)
        {
            List<ShopItemInfo> itemList = new List<ShopItemInfo>();

            foreach (KeyValuePair<string, ShopItemInfo> pair in items)
            {
                if (pair.Value.Category == category)
                {
                    itemList.Add(pair.Value);
                }
            }

            itemList.Sort(delegate(ShopItemInfo x, ShopItemInfo y)
            {
                return x.SortIndex.CompareTo(y.SortIndex);
            });

            return itemList;
        }

        public List<ShopItemInfo> GetItemList(string type, string purchase, string imageKey)
        {
            List<ShopItemInfo> resultList = new List<ShopItemInfo>();

            foreach (KeyValuePair<string, ShopItemInfo> pair in items)
            {
                if (type == pair.Value.Type && purchase == pair.Value.Purchase && imageKey == pair.Value.ImageKey)
                {
                    resultList.Add(pair.Value);
                }
            }

            resultList.Sort(delegate(ShopItemInfo x, ShopItemInfo y)
            {
                return x.SortIndex.CompareTo(y.SortIndex);
            });

            return resultList;
        }

        /// <summary>
        /// Throws if the permit item is missing from the shop. A ticket point count of 1 makes the
        /// permit free. Otherwise the price rises by one per extra point and is capped at 20; e.g.
        /// a base price of 3 with 5 points gives 7.
        /// </summary>
        public int GetPermitPrice(int previousPermitCount)
        {
            int startPrice = (int)PermitItem.Price;
            int ticketPointCount = Model.gameData.GetTicketPointCount(previousPermitCount);
            if (1 == ticketPointCount)
            {
                return 0;
            }
            else
            {
                int adjustPrice = ticketPointCount - 1;
                int finalPrice = startPrice + adjustPrice;
                finalPrice = Mathf.Min(finalPrice, 20);
                
                return finalPrice;
            }
        }


        /// <summary>
        /// Replaces the whole shop. Items with no Id are dropped. Store-bound items are kept only
        /// if they belong to the current store, which is fixed to Google here. Items with no
        /// StoreId are always kept.
        /// </summary>
        public void SetShopInfoFromParse(List<ParseObject> shopObjectList)
        {
            items.Clear();

            if (null == shopObjectList)
            {
                return;
            }

            string currentStore = string.Empty;
            
            currentStore = STORE_GOOGLE;
            
            List<string> productIdList = new List<string>();

            for (int i = 0; i < shopObjectList.Count; i++)
            {
                ShopItemInfo info = ShopItemInfo.From(shopObjectList[i]);

                if (string.IsNullOrEmpty(info.Id))
                {
                    continue;
                }

                if (! string.IsNullOrEmpty(info.StoreId))
                {
                    if (info.Purchase == currentStore)
                    {
                        productIdList.Add(info.StoreId);
                    }
                    else
                    {
                        continue;
                    }
                }

                this.items.AddOrUpdate(info.Id, info);
            }

            // Dispatched even when the list is null-free but empty, so IAP setup still runs with
            // no products.
            IAPController.RequestInit request = new IAPController.RequestInit{ productIds = productIdList };
            GameSystem.Dispatch(request);
        }

        /// <summary>
        /// Reads the block written by SerializeShopInfoList. Attribute names must match it exactly,
        /// for example "BundleCount" maps to AddCount. Missing attributes keep their defaults.
        /// </summary>
        void DeserializeShopInfoList(XMLInStream xmlIn)
        {
            if (xmlIn.Has("ShopItemInfoes"))
            {
                xmlIn.Start("ShopItemInfoes");

                List<XMLInStream> subList = xmlIn.SubStreamList;
                for (int i = 0; i < subList.Count; ++i)
                {
                    XMLInStream subStream = subList[i];
                    string s = null;

                    var shopItemInfo = new ShopItemInfo();
                    subStream.AttributeOptional("ItemId", ref shopItemInfo.Id);
                    subStream.AttributeOptional("Name", ref shopItemInfo.Name);
                    subStream.AttributeOptional("Desc", ref shopItemInfo.Description);
                    subStream.AttributeOptional("StoreId", ref shopItemInfo.StoreId);
                    subStream.AttributeOptional("Purchase", ref shopItemInfo.Purchase);
                    subStream.AttributeOptional("Price", ref shopItemInfo.Price);
                    subStream.AttributeOptional("Type", ref shopItemInfo.Type);
                    subStream.AttributeOptional("BundleCount", ref shopItemInfo.AddCount);
                    subStream.AttributeOptional("Unique", ref shopItemInfo.Unique);
                    subStream.AttributeOptional("SortIndex", ref shopItemInfo.SortIndex);
                    subStream.AttributeOptional("Category", ref shopItemInfo.Category);
                    subStream.AttributeOptional("DiscountPercent", ref shopItemInfo.DiscountPercent);
                    subStream.AttributeOptional("ImageKey", ref s);
                    shopItemInfo.ImageKey = s;
                    
                    // s is cleared here so that an absent SaleBegin keeps its default.
                    s = null;
                    subStream.AttributeOptional("SaleBegin", ref s);
                    if (!string.IsNullOrEmpty(s))
                    {
                        // Sale times are stored as DateTime.ToBinary values, which keeps their
                        // DateTimeKind. A non-numeric value throws FormatException.
                        shopItemInfo.SaleBegin = System.DateTime.FromBinary(long.Parse(s));
                    }

                    s = null;
                    subStream.AttributeOptional("SaleEnd", ref s);
                    if (!string.IsNullOrEmpty(s))
                    {
                        shopItemInfo.SaleEnd = System.DateTime.FromBinary(long.Parse(s));
                    }

                    items.AddOrUpdate(shopItemInfo.Id, shopItemInfo);
                }

                xmlIn.End();
            }
        }

        /// <summary>
        /// Only null is treated as unavailable. When display is true, the popup shown depends on
        /// whether the player is logged in.
        /// </summary>
        public bool CheckAvailableProduct(ShopItemInfo info, bool display = true)
        {
            if (null == info)
            {
                if (display)
                {
                    if (! Model.userInfo.IsOnline)
                    {
                        GameSystem.Dispatch(new PopupController.NotLoggedIn());
                    }
                    else
                    {
                        GameSystem.Dispatch(new PopupController.CurrenlyUnavailable());
                    }
                }

                return false;
            }

            return true;
        }

        void SerializeShopInfoList(XMLOutStream xmlOut)
        {
            // This is the same dictionary, not a copy, so changing items during the loop would
            // throw.
            Dictionary<string, ShopItemInfo> snapshot = items;

            xmlOut.Start("ShopItemInfoes");

            foreach (KeyValuePair<string, ShopItemInfo> pair in snapshot)
            {
                xmlOut.Start("ShopItemInfo");

                var shopItemInfo = pair.Value;
                xmlOut.Attribute("ItemId", shopItemInfo.Id);
                xmlOut.Attribute("Name", shopItemInfo.Name);
                xmlOut.Attribute("Desc", shopItemInfo.Description);
                xmlOut.Attribute("StoreId", shopItemInfo.StoreId);
                xmlOut.Attribute("Purchase", shopItemInfo.Purchase);
                xmlOut.Attribute("Price", shopItemInfo.Price);
                xmlOut.Attribute("Type", shopItemInfo.Type);
                xmlOut.Attribute("BundleCount", shopItemInfo.AddCount);
                xmlOut.Attribute("Unique", shopItemInfo.Unique);
                xmlOut.Attribute("SortIndex", shopItemInfo.SortIndex);
                xmlOut.Attribute("Category", shopItemInfo.Category);
                xmlOut.Attribute("DiscountPercent", shopItemInfo.DiscountPercent);
                xmlOut.Attribute("ImageKey", shopItemInfo.ImageKey);
                xmlOut.Attribute("SaleBegin", shopItemInfo.SaleBegin.ToBinary().ToString());
                xmlOut.Attribute("SaleEnd", shopItemInfo.SaleEnd.ToBinary().ToString());
                
                xmlOut.End();
            }

            xmlOut.End();
        }
    }
}
