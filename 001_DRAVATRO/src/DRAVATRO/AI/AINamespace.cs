// Declares the namespace DRAVATRO.AI, imported by AttractModeWindow.cs, which takes nothing from it.
// The self-readying bots it would hold are driven by ApplicationManager.m_UseBot in AttractModeWindow.
namespace DRAVATRO.AI
{
}
