/*
 * Save data manager contract: reports whether refresh is supported, refreshes data, and saves
 * data.
 */
namespace aldetor.savegame {
	public interface ISaveGameDataManager
	{
		bool supportsRefresh();
		void RefreshData();
		void SaveData();
	}
}
