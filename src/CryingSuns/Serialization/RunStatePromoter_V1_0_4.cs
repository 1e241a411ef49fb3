/*
 * Migrates a run state from 1.0.3 to 1.0.4 on a copy of the input. Each plain string in
 * auxiliarySystems becomes an object holding that string and an integer parameter of 0.
 */
using LitJson;

namespace CryingSuns.Serialization
{
    public class RunStatePromoter_V1_0_4 : AbstractSerializableStatePromoter
    {
        private const string ATTNAME_AUXILIARY_SYSTEMS = "auxiliarySystems";
        private const string ATTNAME_AUXILIARY_SYSTEM_KEY = "auxSysKey";
        private const string ATTNAME_AUXILIARY_SYSTEM_PARAMINT1 = "paramInt1";

        public RunStatePromoter_V1_0_4() : base("1.0.3", "1.0.4")
        {}

        public override JsonData Promote(JsonData _sourceObject)
        {
            // Round-tripping through JSON text gives an independent copy, so _sourceObject stays
            // unchanged.
            JsonData newData = JsonMapper.ToObject(_sourceObject.ToJson());
            UpdateAuxiliarySystems(newData);
            SetToMaxVersion(newData);
            return newData;
        }

        private void UpdateAuxiliarySystems(JsonData _object)
        {
            JsonData auxSysList = GetJsonData(_object, ATTNAME_AUXILIARY_SYSTEMS);
            for (int i = 0; i < auxSysList.Count; i++)
            {
                var oldAux = GetString(auxSysList, i);
                if (!string.IsNullOrEmpty(oldAux))
                {
                    auxSysList[i] = new JsonData();
                    auxSysList[i][ATTNAME_AUXILIARY_SYSTEM_KEY] = oldAux;
                    auxSysList[i][ATTNAME_AUXILIARY_SYSTEM_PARAMINT1] = 0;
                }
                else
                {
                    // Null or empty entries are dropped, and i steps back so that the element
                    // shifted into slot i is still visited. Example: ["a", "", "b"] becomes two
                    // objects, for "a" and "b". If GetString's cast fails on an element, it logs
                    // and returns null, so that element is dropped too.
                    auxSysList.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
