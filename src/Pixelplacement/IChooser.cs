/*
 * Callbacks an item gets when it is selected, deselected, pressed and released.
 */
namespace Pixelplacement
{
    internal interface IChooser
    {
        void Selected();
        void Deselected();
        void Pressed();
        void Released();
    }
}
