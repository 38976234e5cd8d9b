// Stand-in for the obfuscator runtime that the first commit calls to hide its own strings.
// It decodes nothing: each look-up hands back its id as text, and the module initializer does
// nothing. See "Strings the code hides" in shared/DESIGN.md.
namespace sj263jsqZxQos8QQo7
{
    public static class x8yH1VFjNeiUXaW0RQ
    {
        public static string zK14EM7G92(int id)
        {
            return id.ToString();
        }
    }
}

namespace rbkmfB8uNhXmxBNpKN
{
    public static class MsnHyvqfPc3jqaSYXu
    {
        public static string yZgf6aEweS(int id)
        {
            return id.ToString();
        }
    }
}

namespace hR4Je5DJpxxw3QgbAQ
{
    public static class isLqHX6iBmkq0uIaDw
    {
        public static void aV09MGUza0rLU()
        {
        }
    }
}
