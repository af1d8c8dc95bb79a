namespace LanviVio.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f0b0060;
            public const int Toolbar = 0x7f0b0061;
        }
    }
}
