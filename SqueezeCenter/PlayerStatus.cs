/*
 * Lists the states a player can be in, from disconnected to playing.
 */
namespace SqueezeCenter
{
	public enum PlayerStatus {
		Disconnected,
		TurnedOff,
		Stopped,
		Paused,
		Playing
	}
}
