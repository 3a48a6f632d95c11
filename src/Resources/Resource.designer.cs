namespace AlsaNix.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f0b0000;
            public const int toolbar = 0x7f0b0001;
        }

        public partial class Mipmap
        {
            public const int ic_launcher = 0x7f0d0001;
        }

        public partial class Raw
        {
            public const int notification_sound = 0x7f100000;
        }
    }
}
