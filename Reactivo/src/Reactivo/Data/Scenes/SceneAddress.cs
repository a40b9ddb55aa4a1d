/*
 * Locates a scene by bank index and scene index, both starting at -1.
 */
namespace Reactivo.Data.Scenes
{
	class SceneAddress
	{
		public int SceneIndex { get; set; } = -1;
		public int BankIndex { get; set; } = -1;
	}
}
