using UnityEngine;
using WaterToss;
using Parse;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melvezo;
using WaterToss.Model;

namespace WaterToss
{
    // Serialization/Deserialization Storage
    public class Storage : LocalXmlStorage
    {
        public override string FileName
        {
            get { return "WaterTossStorage.xml"; }
        }

        public override bool Load()
        {
            if (! base.Load())
            {
                return false;
            }

            return true;
        }

        public override bool Save()
        {
            // Saving is skipped, returning false, whenever a DeviceId is registered.
            if (! string.IsNullOrEmpty(GameSystem.Registry["DeviceId"]))
            {
                return false;
            }

            if (! base.Save())
            {
                return false;
            }

            return true;
        }

        public string GetRawContent()
        {
            return ResourcesEx.LoadTextFromHDD(FullPath);
        }

        public void Delete()
        {
            File.Delete(FullPath);
        }

        /// <summary>
        /// Order matters: Deserialize reads the sections in this same order.
        /// </summary>
        protected override void Serialize(XMLOutStream xmlOut)
        {
            xmlOut.Start("Storage");
            {
                WaterTossModel.Instance.Serialize(xmlOut);
                WaterTossModel.Instance.PlayStat.Serialize(xmlOut);
                ShopController.Instance.shopInfo.Serialize(xmlOut);
                BuffEffectBuffer.Instance.Serialize(xmlOut);
            }
            xmlOut.End();
        }

        protected override void Deserialize(XMLInStream xmlIn)
        {
            WaterTossModel.Instance.Deserialize(xmlIn);
            WaterTossModel.Instance.PlayStat.Deserialize(xmlIn);
            ShopController.Instance.shopInfo.Deserialize(xmlIn);
            BuffEffectBuffer.Instance.Deserialize(xmlIn);
        }
    }

    /// <summary>
    /// Purchase data kept in its own file. It inherits the same DeviceId save check.
    /// </summary>
    public class IAPStorage : Storage
    {
        public override string FileName
        {
            get { return "WaterTossIAPStorage.xml"; }
        }

        protected override void Serialize(XMLOutStream xmlOut)
        {
            xmlOut.Start("Storage");
            {
                WaterTossModel.Instance.IAPController.Serialize(xmlOut);
            }
            xmlOut.End();
        }

        protected override void Deserialize(XMLInStream xmlIn)
        {
            WaterTossModel.Instance.IAPController.Deserialize(xmlIn);
        }
    }
}
