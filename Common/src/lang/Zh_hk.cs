using System.Collections.Generic;

namespace Common.lang
{
    /// <summary>
    /// The zh-hk table: a copy of the zh-cn texts, which a zh-hk override file can replace.
    /// </summary>
    public static class Zh_hk
    {
        public static Dictionary<string, string> Default = new Dictionary<string, string>(Zh_cn.Default);
    }
}
