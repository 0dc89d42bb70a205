/*
 * Callback PluginManager invokes after a watcher-loaded real-time scanner is added.
 */
namespace jp.ac.vallano.pepm.manager
{
	public interface IPluginManagerObserver
	{
		void UpdateRealTimeScanners();
	}
}
