/*
 * Adds press-and-hold handling to a Xamarin.Forms Button. A press starts a one-shot timer. If the
 * button is still held when the timer fires, a long press is recorded and LongPressCommand is
 * queued on the main thread. A release before that stops the timer and queues ShortPressCommand
 * instead. The timer and the released flag are shared between the UI thread and the timer's
 * thread-pool callback, so they are guarded by one lock object.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;

namespace GalveTor.Behaviours {
  public class LongPressBehaviour : Behavior<Button> {
    /// <summary>
    /// Default hold time in milliseconds, used when the parameterless constructor is chosen.
    /// </summary>
    private const int Duration = 500;
    public static readonly BindableProperty CommandParameterProperty =
      BindableProperty.Create(
        "CommandParameter", typeof( object ),
        typeof( LongPressBehaviour ));

    public static readonly BindableProperty LongPressCommandProperty =
      BindableProperty.Create(
        "LongPressCommand", typeof( ICommand ),
        typeof( LongPressBehaviour ));

    public static readonly BindableProperty ShortPressCommandProperty =
      BindableProperty.Create(
        "ShortPressCommand", typeof( ICommand ),
        typeof( LongPressBehaviour ));

    /// <summary>
    /// Serialises access to _timer and _isReleased between the button's event handlers and the
    /// timer callback.
    /// </summary>
    private readonly object _syncObject = new object();

    private readonly int _duration;
    private Timer _timer;
    private volatile bool _isReleased;
    /// <summary>
    /// Set by the timer callback and read by InvokeCommand on the main thread to pick which command
    /// runs; reset after the release that ends a long press.
    /// </summary>
    private bool LongPress;

    public Button AssociatedObject { get; private set; }

    public object CommandParameter {
      get { return this.GetValue(CommandParameterProperty); }
      set { this.SetValue(CommandParameterProperty, value); }
    }

    public ICommand LongPressCommand {
      get { return ( ICommand ) this.GetValue(LongPressCommandProperty); }
      set { this.SetValue(LongPressCommandProperty, value); }
    }

    public ICommand ShortPressCommand {
      get { return ( ICommand ) this.GetValue(ShortPressCommandProperty); }
      set { this.SetValue(ShortPressCommandProperty, value); }
    }

    public LongPressBehaviour() {
      this._isReleased = true;
      this._duration = Duration;
    }

    public LongPressBehaviour(int duration)
      : this() {
      this._duration = duration;
    }

    protected override void OnAttachedTo(Button button) {
      base.OnAttachedTo(button);

      this.AssociatedObject = button;
      this.AssociatedObject.BindingContextChanged += OnBindingContextChanged;

      this.AssociatedObject.Pressed += this.Button_Pressed;
      this.AssociatedObject.Released += this.Button_Released;
    }

    protected override void OnDetachingFrom(Button button) {
      base.OnDetachingFrom(button);

      button.BindingContextChanged -= OnBindingContextChanged;
      this.AssociatedObject = null;

      button.Pressed -= this.Button_Pressed;
      button.Released -= this.Button_Released;
    }

    private void OnBindingContextChanged(object sender, EventArgs e) {
      base.OnBindingContextChanged();
      // Copying the button's context lets bindings on CommandParameter and the two commands
      // resolve against the same data as the button.
      this.BindingContext = this.AssociatedObject.BindingContext;
    }

    private void DeInitializeTimer() {
      lock (this._syncObject) {
        if (this._timer == null) {
          return;
        }

        // Stops any pending callback before the timer is disposed.
        this._timer.Change(Timeout.Infinite, Timeout.Infinite);
        this._timer.Dispose();

        this._timer = null;
      }
    }

    private void InitializeTimer() {
      lock (this._syncObject) {
        // Due time is the hold duration and the period is infinite, so the callback fires once,
        // e.g. 500 ms after the press with the default.
        this._timer = new Timer(this.Timer_Elapsed, null, this._duration, Timeout.Infinite);
      }
    }

    private void Timer_Elapsed(object state) {
      lock (this._syncObject) {
        // A release that came first already handled the tap as a short press, so nothing more is
        // done here.
        if (this._isReleased) {
          return;
        }

        this.LongPress = true;

        Device.BeginInvokeOnMainThread(this.InvokeCommand);
      }

      this.DeInitializeTimer();
    }

    private void Button_Pressed(object sender, EventArgs e) {
      // Marking the button as held before the timer starts lets Timer_Elapsed see the press as
      // still active.
      this._isReleased = false;
      this.InitializeTimer();
    }

    private void Button_Released(object sender, EventArgs e) {
      lock (this._syncObject) {
        this._isReleased = true;
      }

      this.DeInitializeTimer();

      // Clearing the flag after the queued long-press command readies the next press.
      if (this.LongPress) {
        Device.BeginInvokeOnMainThread(() => this.LongPress = false);

        return;
      }

      // LongPress is false here, so InvokeCommand runs ShortPressCommand.
      Device.BeginInvokeOnMainThread(this.InvokeCommand);
    }

    /// <summary>
    /// Runs on the main thread. A missing command for the chosen press type is skipped without
    /// error.
    /// </summary>
    protected virtual void InvokeCommand() {
      if (this.LongPress) {
        if (this.LongPressCommand != null) {
          this.LongPressCommand.Execute(this.CommandParameter);
        }
      } else {
        if (this.ShortPressCommand != null) {
          this.ShortPressCommand.Execute(this.CommandParameter);
        }
      }
    }
  }
}
