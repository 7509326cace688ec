/*
 * Contract with one method that builds and returns an IGameData instance.
 */
namespace Lorrevia.GameUtils.Mode
{
	public interface IGameSetup
	{
		IGameData SetupGameData();
	}
}
