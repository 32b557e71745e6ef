// Stand-in for the StatusArgs event data of wyDay's managed TurboActivate wrapper (named by
// TrialCallbackHandler). Nothing raises the trial callback here, so it holds no members.
namespace wyDay.TurboActivate
{
    public class StatusArgs : EventArgs
    {
    }
}
