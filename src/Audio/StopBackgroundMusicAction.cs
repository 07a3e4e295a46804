/*
 * Action that stops background music through the conductor's audio service, doing nothing when no
 * such service is registered.
 */
using EldeVia.CAT;

namespace EldeVia.Audio
{

	[CAT.CATegory("Action/Audio")]
	[CAT.CATDescription("Stops background music that's playing from the Audio Service.")]
	public class StopBackgroundMusicAction : CATInstantAction
	{
		protected override void DoAction(CATContext context)
		{
			IAudioService audio = Conductor.GetConductor().GetLocalServiceByInterface<IAudioService>();
			if (audio == null)
			{
				return;
			}
			audio.StopMusic();
		}
	}
}
