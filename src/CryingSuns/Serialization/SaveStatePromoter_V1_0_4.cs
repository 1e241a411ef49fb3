/*
 * Migrates a save from 1.0.3 to 1.0.4 on a copy of the input. It sets three boolean fields from
 * Unity PlayerPrefs, then stamps the new version.
 */
using LitJson;
using UnityEngine;

namespace CryingSuns.Serialization
{
    public class SaveStatePromoter_V1_0_4 : AbstractSerializableStatePromoter
    {
        public SaveStatePromoter_V1_0_4() : base("1.0.3", "1.0.4")
        {}

        public override JsonData Promote(JsonData _sourceObject)
        {
            JsonData newData = JsonMapper.ToObject(_sourceObject.ToJson());
            SetFlag(newData, "firstGameOver");
            SetFlag(newData, "firstStartDone");
            SetFlag(newData, "firstStartChapter5Done");
            SetToMaxVersion(newData);
            return newData;
        }
        private void SetFlag(JsonData _object, string _key)
        {
            // The flag is true exactly when PlayerPrefs holds a key of that name. Any value
            // already in the save is overwritten.
            _object[_key] = PlayerPrefs.HasKey(_key);
        }
    }
}
