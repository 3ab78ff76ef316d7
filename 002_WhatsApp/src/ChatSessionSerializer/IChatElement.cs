/*
 * Declares one contract for chat items that can hand back an Element.
 */
namespace ChatSessionSerializer
{
    public interface IChatElement
    {
        Element GetElement();
    }
}
