[assembly: global::Android.Runtime.ResourceDesignerAttribute("LanroRen.Droid.Resource", IsApplication = true)]

namespace LanroRen.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int app_yellow = 2130837504;
            public const int selector = 2130837505;
        }

        public partial class Id
        {
            public const int InfoWindowSubtitle = 2131296256;
            public const int InfoWindowTitle = 2131296257;
            public const int sliding_tabs = 2131296258;
            public const int toolbar = 2131296259;
        }

        public partial class Layout
        {
            public const int MapInfoWindow = 2130903040;
            public const int Tabbar = 2130903041;
            public const int Toolbar = 2130903042;
        }

        public partial class Style
        {
            public const int MainTheme = 2131361792;
            public const int MainTheme_Base = 2131361793;
            public const int MainTheme_Splash = 2131361794;
        }
    }
}
