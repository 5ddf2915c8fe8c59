/*
 * Names port 445 as a single enum member, Port_445.
 */
namespace types_namespace
{
    public enum Ports
    {
        Port_445 = 445
    }
}
