using UnityEngine;
using System.IO;
using Melvezo;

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
            if (! string.IsNullOrEmpty(GameSystem.config["DeviceId"]))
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
        /// Order matters: Deserialize reads the sections in this same order. The buff totals are
        /// not saved: GameInfo recounts them from the collections it loads.
        /// </summary>
        protected override void Serialize(XMLOutStream xmlOut)
        {
            xmlOut.Start("Storage");
            {
                Model.userInfo.Serialize(xmlOut);
                Model.gameInfo.Serialize(xmlOut);
                Model.optionInfo.Serialize(xmlOut);
                Model.shopInfo.Serialize(xmlOut);
            }
            xmlOut.End();
        }

        protected override void Deserialize(XMLInStream xmlIn)
        {
            Model.userInfo.Deserialize(xmlIn);
            Model.gameInfo.Deserialize(xmlIn);
            Model.optionInfo.Deserialize(xmlIn);
            Model.shopInfo.Deserialize(xmlIn);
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
                Model.iapInfo.Serialize(xmlOut);
            }
            xmlOut.End();
        }

        protected override void Deserialize(XMLInStream xmlIn)
        {
            Model.iapInfo.Deserialize(xmlIn);
        }
    }
}
