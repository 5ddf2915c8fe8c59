/*
 * Holds a single response code, MyCommandOk, with the value 1.
 */
namespace types_namespace
{
    public enum MyCommandResponse
    {
        MyCommandOk = 1
    }
}
