/*
 * Internal tags for the six kinds of JSON value.
 */
namespace JalveLia.Types
{
    internal enum TJsonValueTypes
    {
        jvString, jvNumber, jvObject, jvArray, jvBoolean, jvNull
    }
}
