/*
 * Exposes one fixed date string as a constant for use within the assembly.
 */
namespace JalveLia.DateStamp
{
    internal class TDateStamp
    {
        public const string COMPILE_DATE = "2019.12.08";
    }
}
