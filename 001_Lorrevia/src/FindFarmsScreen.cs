/// <summary>
/// The online farm search screen; FindFarmsFilterScreen edits its parameters.
/// </summary>
public class FindFarmsScreen : MilkPanel
{
	public struct FindParameters
	{
		public enum SearchFilters
		{
			All,
			Friends,
			Favorites,
			Recent
		}

		public enum SortModes
		{
			Ping,
			Players,
			Level,
			Name
		}

		public PlayerPermissions MinimumPermissions;
		public SearchFilters SearchFilter;
		public SortModes SortMode;
	}
}
