/*
 * Interfaces for objects that draw GUI content or a closable window.
 */
namespace RapidGUI
{
    public interface IDoGUI
    {
        void DoGUI();
    }

    public interface IDoGUIWindow
    {
        void DoGUIWindow();
        void CloseWindow();
    }
}
