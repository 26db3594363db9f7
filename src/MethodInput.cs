/*
 * Input object carrying a single Target string.
 */
namespace PrileTor.ICRUDS.Standard
{
    public class MethodInput
    {
        public string Target { get; set; }
    }
}
