/*
 * Declares two contracts: a bool-returning window-closing hook and a cleanup method.
 */
namespace WhatsApp
{
    public interface IClosing
    {
        bool OnWindowClosing();
    }

    public interface ICleanup
    {
        void Cleanup();
    }
}
