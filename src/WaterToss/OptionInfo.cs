using UnityEngine;
using Melvezo;

namespace WaterToss
{
    /// <summary>
    /// The player's settings: sound switches, vibration, push messages and the costume worn.
    /// Saved with the storage file.
    /// </summary>
    public class OptionInfo
    {
        /// <summary>
        /// A new instance holds false and 0 until Initialize sets the defaults.
        /// </summary>
        public bool bgm;
        public bool effect;
        public bool vibration;
        public bool pushMessage;

        // Costume id worn by Nana; 0 = none selected.
        public int selectedCostume;

        public void Initialize()
        {
            bgm = true;
            effect = true;
            vibration = true;
            pushMessage = true;
            selectedCostume = 0;
        }

        public void Serialize(XMLOutStream xmlOut)
        {
            xmlOut.Start("Option");
            xmlOut.Attribute("BGM", bgm);
            xmlOut.Attribute("Effect", effect);
            xmlOut.Attribute("Vibration", vibration);
            xmlOut.Attribute("PushMessage", pushMessage);
            xmlOut.Attribute("SelectedCostume", selectedCostume);
            xmlOut.End();
        }

        public void Deserialize(XMLInStream xmlIn)
        {
            // Without an Option element, the current values are kept, which is why Initialize
            // should come first.
            if (!xmlIn.Has("Option"))
            {
                return;
            }

            xmlIn.Start("Option");
            xmlIn.AttributeOptional("BGM", ref bgm);
            xmlIn.AttributeOptional("Effect", ref effect);
            xmlIn.AttributeOptional("Vibration", ref vibration);
            xmlIn.AttributeOptional("PushMessage", ref pushMessage);
            xmlIn.AttributeOptional("SelectedCostume", ref selectedCostume);
            xmlIn.End();
        }
    }
}
