/*
 * Implementers refresh themselves when UpdateChanges is called on them.
 */
namespace NetWeaver2.Engine
{
    public interface INetWeaverChangeListener
    {
        void UpdateChanges();
    }
}
