/*
 * A single lower-case origin string whose constant name matches its value.
 */
namespace Constants.Constants
{
    public class OrigensDeEventosNuntec
    {
        public const string fuelings = "fuelings";
    }
}
