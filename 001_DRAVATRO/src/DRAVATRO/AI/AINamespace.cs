// Declares the namespace DRAVATRO.AI, imported by AttractModeWindow.cs, which takes nothing from it.
namespace DRAVATRO.AI
{
}
