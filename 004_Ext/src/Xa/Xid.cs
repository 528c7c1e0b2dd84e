namespace Welrano.Jms.Xa
{
    public struct XidFlags
    {
        public static readonly int MAXGTRIDSIZE = 64;
        public static readonly int MAXBQUALSIZE = 64;
    }
        
}
