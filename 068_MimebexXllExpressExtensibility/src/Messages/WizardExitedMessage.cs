
namespace Mimebex.XllExpress.Extensibility.Messages
{
    /// <summary>
    /// Represents a message indicating that a wizard has been exited.
    /// </summary>
    public class WizardExitedMessage
    {
    }
}
