using System.Collections.Generic;
using TaldaRio.Extensions;
#if UNITY_EDITOR
using UnityEngine;
#endif

namespace TaldaRio
{
    public abstract class ShouterBankDefinition : IShouterBankDefinition
    {
        public abstract List<string> GetKeys();
    }
}
