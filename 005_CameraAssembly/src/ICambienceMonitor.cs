namespace CameraAssembly {
	/// <summary> 
	/// Indicates the current of a Cambience monitor.
	/// </summary>
	public enum MonitorState {
		/// <summary> The monitor is currently stopped. </summary>
		Stopped,
		/// <summary> The monitor is currently running. </summary>
		Running,
		/// <summary> The monitor is currently suspended. </summary>
		Suspended
	}

	/// <summary> 
	/// Signature of a monitor state change event handler.
	/// </summary>
	public delegate void MonitorStateChangeHandler(object sender, MonitorState newstate);

	/// <summary> 
	/// Common interface for all types of monitors. 
	/// </summary>
	public interface ICambienceMonitor {
		/// <summary>
		/// Triggered whenever this monitor's state changes.
		/// </summary>
		event MonitorStateChangeHandler StateChanged;
		/// <summary>
		/// Causes this monitor to start its targetting mechanism. This monitor must be pointed
		/// at a non-null target for this method to work.
		/// </summary>
		void Begin();
		/// <summary>
		/// Causes this monitor to, first of all target the entity described by targetURL, and
		/// then begin its targetting mechanism.
		/// </summary>
		/// <param name="targetURL">
		/// The Cambience URL of the entity that this monitor should focus onto. If this parameter
		/// is null, then the one this monitor is already pointed at is used instead.
		/// </param>
		void Begin(string targetURL);
		/// <summary>
		/// Suspends this monitor. The targetting mechanism is stopped, but this monitor maintains
		/// focus on a monitor.
		/// </summary>
		void Suspend();
		/// <summary>
		/// Resume this monitor from a suspended state.
		/// </summary>
		void Resume();
		/// <summary>
		/// Causes this monitor to stop its targetting mechanism. But unlike Suspend, it will lose
		/// its target when this method is called.
		/// </summary>
		void End();

		/// <summary>
		/// Returns the current state of this monitor.
		/// </summary>
		MonitorState State { 
			// Read-only. StateChanged reports each transition with the new value, and the Begin,
			// Suspend, Resume and End summaries describe which state each leads toward.
			get;
		}
	}
}
