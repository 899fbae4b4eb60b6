/*
 * Debounces an update callback: each DeferUpdate stops and restarts a timer, so a burst of calls
 * yields one callback, one interval after the last call. Each constructor creates only one of
 * three timer kinds, and Enable, the tick handlers and Cancel act on whichever timer field is
 * non-null. The bEnabled flag is the shared gate: a tick that finds it false returns without
 * calling back.
 */
using System.Timers;
using System.Windows.Threading;
using System;
using System.Windows.Forms;
using System.ComponentModel;

//
// deferred updates (via a timer)
//
public class DeferredUpdater
{
	System.Timers.Timer timer;
	System.Windows.Forms.Timer timer2;
	DispatcherTimer dtimer;

	bool bEnabled = true;

	public delegate void DelegateOnUpdate();

	DelegateOnUpdate m_UpdateCallback;

	public DeferredUpdater(ISynchronizeInvoke sync, DelegateOnUpdate updatecallback, double milliseconds = 300)
	{
		timer = new System.Timers.Timer(milliseconds);
		// When sync is not null, Elapsed is raised on that object's thread, so the callback can
		// touch its controls.
		timer.SynchronizingObject = sync;
		timer.Enabled = false;
		m_UpdateCallback = updatecallback;
		timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
	}

	public DeferredUpdater(DelegateOnUpdate updatecallback, double milliseconds = 300)
	{
		timer2 = new System.Windows.Forms.Timer();
		// The interval is truncated to whole milliseconds, and this timer starts enabled, so the
		// callback first runs one interval after construction even without DeferUpdate.
		timer2.Interval = (int)milliseconds;
		timer2.Enabled = true;
		m_UpdateCallback = updatecallback;
		timer2.Tick += new EventHandler(timer2_Tick);
	}

	void Enable(bool bEnable)
	{

		// Stopping before starting restarts the countdown: with 300 ms, calls at 0 ms and 200 ms
		// give a single callback near 500 ms.
		bEnabled = bEnable;
		if (timer != null)
		{
			timer.Stop();
			if (bEnable)
			{
				timer.Enabled = true;
				timer.Start();
			}
		}

		if (dtimer != null)
		{
			dtimer.Stop();
			if (bEnable)
			{
				dtimer.Start();
			}
		}

		if (timer2 != null)
		{
			timer2.Stop();
			if (bEnable)
			{
				timer2.Enabled = true;
				timer2.Start();
			}
		}

	}

	public DeferredUpdater(DispatcherObject sync, DelegateOnUpdate updatecallback, double milliseconds = 300)
	{
		// A DispatcherTimer ticks on the dispatcher of the thread that constructs it.
		dtimer = new DispatcherTimer();
		dtimer.Tick += new EventHandler(dispatcherTimer_Tick);
		dtimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
		m_UpdateCallback = updatecallback;
	}

	void dispatcherTimer_Tick(object sender, EventArgs args)
	{
		if (!bEnabled)
			return;
		// Disabling before the callback makes each deferral fire at most once; a DeferUpdate
		// made while the callback runs starts a new one.
		Enable(false);
		m_UpdateCallback();
	}


	void timer_Elapsed(object sender, ElapsedEventArgs e)
	{
		if (!bEnabled)
			return;
		Enable(false);
		m_UpdateCallback();
	}

	void timer2_Tick(object sender, EventArgs e)
	{
		if (!bEnabled)
			return;
		Enable(false);
		m_UpdateCallback();
	}

	public void DeferUpdate()
	{
		Enable(true);
	}

	public void Cancel(bool _UpdateIfPending)
	{
		// The callback runs now only when a timer is still enabled, meaning an update is pending.
		if (_UpdateIfPending)
		{
			if ((timer != null && timer.Enabled) || (dtimer != null && dtimer.IsEnabled) || (timer2 != null && timer2.Enabled))
				m_UpdateCallback();
		}
		// A later DeferUpdate sets the flag again through Enable.
		bEnabled = false;
		if (timer != null)
			timer.Stop();
		if (dtimer != null)
			dtimer.Stop();
		if (timer2 != null)
			timer2.Stop();
	}
}
