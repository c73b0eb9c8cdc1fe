using System.Collections.Generic;
using TaldaRio.Extensions;
#if UNITY_EDITOR
using UnityEngine;
#endif

namespace TaldaRio
{
    public class CommonBankDefinition : ShouterBankDefinition
    {
        public override List<string> GetKeys()
        {
            List<string> keys = new List<string>();

            keys.AddRange(typeof(CommonShouterKeys).EnumNames());
            keys.AddRange(typeof(CommonSFXKeys).EnumNames());
            keys.AddRange(typeof(ProgressSFXKeys).EnumNames());

            return keys;
        }
    }
}
