/*
 * Implementers return the document object that actions should target.
 */
namespace NetWeaver2.Engine
{
    public interface INetWeaverObjectContainer
    {
        DDocumentObject NWActionTarget();
    }
}
