/*
 * Plays an animated GIF in a WPF Image control, optionally with a MediaElement sound.
 * ImageAnimator advances the frames of a System.Drawing Bitmap on its own timer and reports each
 * change. OnFrameChanged passes that change to the control's dispatcher, where
 * FrameUpdatedCallback moves the bitmap on and shows a frozen BitmapSource from GetSource's
 * per-frame cache. Play must run before frames are shown, and Stop ends both animation and audio.
 * When the sound ends or fails, the animation is reset to its first cached frame and stopped, and
 * the caller's callback runs.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using IXVEVO.SupportFramework.Common.Utilities;


namespace TelteVel.Models
{
    class GifPlayer
    {
        private Bitmap _bitmap;
        /// <summary>
        /// Cache of converted frames, indexed by _sourceIndex; once a slot is filled it is reused,
        /// and the bitmap is not read again for it.
        /// </summary>
        private BitmapSource[] _bitmapSources;
        /// <summary>
        /// Counter that picks the cache slot; GetSource advances it by one per call and wraps it at
        /// _numFrames.
        /// </summary>
        private int _sourceIndex;
        private int _numFrames;         // number of frames in animated gif icon.
        private System.Windows.Controls.Image _imageControl;    // image control the animated gif is shown in.
        private MediaElement _audioControl;  // the audio that is played along side the source.
        private bool _wasReset;         // set by ResetAnimation so FrameUpdatedCallback shows the first frame once more.
        private RoutedEventHandler _mediaEndedHandler;    // end handler added by the last Play.
        private EventHandler<ExceptionRoutedEventArgs> _mediaFailedHandler;    // failure handler added by the last Play.

        [DllImport ("gdi32.dll")]
        public static extern bool DeleteObject (IntPtr hObject);

        private bool _isAnimating;

        public bool isAnimating {
            get { return _isAnimating; }
        }

        /// <summary>
        /// A relative gifName is resolved against the current directory, which is why that
        /// directory is logged on failure. Exceptions are only logged, so a failed load leaves
        /// _bitmap and possibly the cache null, and later calls then fail inside their own catch
        /// blocks.
        /// </summary>
        public GifPlayer (System.Windows.Controls.Image imageControl, string gifName,int numFrames,MediaElement audioControl=null) {
            try {
                _imageControl = imageControl;
                _audioControl = audioControl;
                _numFrames = numFrames;
                _bitmap = new Bitmap (gifName); // load the gif from the file with the provided name
                _bitmapSources = new BitmapSource[_numFrames];  // N sources, so for each frame there is a slot in _bitmapSources.
                _isAnimating = false;
            }
            catch (Exception e) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage ($"BaseDirectory = {Environment.CurrentDirectory}");
                    DebugLog.LogDebugMessage ($"Exception in GifPlayer(gif name = \"{gifName}\") => {e.Message}");
                }
            }
        }

        /// <summary>
        /// The slot follows the counter, not the bitmap's active frame, so slot i holds whatever
        /// frame was current the first time the counter reached i. With numFrames 4, calls one to
        /// four fill slots 0 to 3 and the fifth call returns slot 0 from the cache. numFrames
        /// should therefore equal the GIF's frame count for the cycle to line up.
        /// </summary>
        private BitmapSource GetSource () {
            BitmapSource source = null;
            IntPtr hBitmap = IntPtr.Zero;

            try
            {
                // check cache for information.
                if (_bitmapSources[_sourceIndex] != null)
                {
                    source = _bitmapSources[_sourceIndex];
                }
                else
                {
                    // GetHbitmap creates a GDI bitmap of the active frame that the caller owns;
                    // CreateBitmapSourceFromHBitmap copies it, so the handle is freed below once
                    // the copy exists.
                    hBitmap = _bitmap.GetHbitmap ();
                    source = Imaging.CreateBitmapSourceFromHBitmap (hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions ());
                                        
                    if (source != null && source.CanFreeze)
                    {
                        // A frozen source is immutable and can be read from any thread, so the
                        // cached frame can be reused on every cycle.
                        source.Freeze();
                    }

                    _bitmapSources[_sourceIndex] = source;
                    DeleteObject(hBitmap);        // free the GDI bitmap handle.
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("Exception in CreateBitmapSources(): " + e.Message);
                }

            }

            // This runs outside the try, so a _numFrames of 0 throws DivideByZeroException to the
            // caller.
            _sourceIndex = (_sourceIndex + 1) % _numFrames;
            
            return source;
        }

        /// <summary>
        /// Runs on the UI thread. _wasReset lets it run once even after ResetAnimation has stopped
        /// the animation, so the first frame is still shown.
        /// </summary>
        private void FrameUpdatedCallback () {
            try {
                if (isAnimating || _wasReset) {
                    // UpdateFrames moves each animated bitmap whose frame time has passed to its
                    // next frame before the source is taken.
                    ImageAnimator.UpdateFrames (); // update the individual frame
                    _imageControl.Source = GetSource ();

                    ((UIElement)_imageControl.Parent).InvalidateVisual ();
                    
                    _wasReset = false;
                }
            }
            catch (Exception e) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage ("Exception in FrameUpdatedCallback(): " + e.Message);
                }

            }
        }

        /// <summary>
        /// On frame changed => update
        /// </summary>
        private void OnFrameChanged (object sender, EventArgs e) {
            // ImageAnimator raises this off the UI thread, and WPF controls can be touched only
            // through their own dispatcher, hence BeginInvoke instead of a direct call.
            if (isAnimating) {
                try {
                    _imageControl.Dispatcher.BeginInvoke (DispatcherPriority.Normal,
                                                          new Action (FrameUpdatedCallback));
                }
                catch (Exception ex) {
                    if (DebugLog.IsDebug) {
                        DebugLog.LogDebugMessage ("Exception on OnFrameChanged() => " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the animation to its first frame and optionally stops it.
        /// </summary>
        /// <param name="stop">Stops the animation after the reset</param>
        public void ResetAnimation (bool stop = false) {
            // Does nothing when the animation is not running, so a reset after Stop has no effect.
            if (isAnimating) {

                try {
                    // Pointing the counter back at slot 0 makes the next GetSource return the
                    // first cached frame.
                    _sourceIndex = 0;
                    _wasReset = true;
                    // Send is the highest dispatcher priority, so this update goes ahead of
                    // pending normal-priority frame updates; it is still only queued, so when stop
                    // is true Stop has run before it executes, which is why _wasReset is set.
                    _imageControl.Dispatcher.BeginInvoke (DispatcherPriority.Send, new Action (FrameUpdatedCallback));

                    if (stop) {
                        Stop ();
                    }
                }
                catch (Exception e) {
                    if (DebugLog.IsDebug) {
                        DebugLog.LogDebugMessage ("Exception on ResetAnimation() => " + e.Message);
                    }

                }
            }
        }

        public void Stop () {
            if (isAnimating) {
                try {
                    // The method group makes a new delegate, but delegates with the same target
                    // and method compare equal, so the handler added in Play is removed.
                    ImageAnimator.StopAnimate (_bitmap, OnFrameChanged);
                    _isAnimating = false;
                    
                    if (_audioControl != null) {
                        _audioControl.Stop ();
                    }
                }
                catch (Exception e) {
                    if (DebugLog.IsDebug) {
                        DebugLog.LogDebugMessage ("Exception on Stop() => " + e.Message);
                    }
                }
            }
        }

        public void Play (EventHandler afterPlayerCallback = null) {
            // A call made while the animation is running is ignored, including its callback.
            if (!isAnimating) {
                try {
                    _isAnimating = true;
                    // The current source is shown at once rather than after the first frame
                    // change; _isAnimating is set before Animate because OnFrameChanged ignores
                    // changes while it is false.
                    _imageControl.Source = GetSource ();
                    ImageAnimator.Animate (_bitmap, OnFrameChanged);

                    if (_audioControl != null) {
                        PlayAudio (afterPlayerCallback);
                    }
                }
                catch (Exception e) {
                    if (DebugLog.IsDebug) {
                        DebugLog.LogDebugMessage ("Exception on Play() => " + e.Message);
                    }
                }
            }
        }

        private void PlayAudio (EventHandler afterPlayerCallback) {
            try {
                // Handlers from an earlier Play are removed before new ones are added, so one end
                // event runs the callback once.
                if (_mediaEndedHandler != null) {
                    _audioControl.MediaEnded -= _mediaEndedHandler;
                }
                if (_mediaFailedHandler != null) {
                    _audioControl.MediaFailed -= _mediaFailedHandler;
                }
                // The lambdas are kept in fields because an anonymous handler can be removed only
                // with the same delegate instance.
                _mediaEndedHandler = (obj, args) => onMediaEnded (afterPlayerCallback);
                _audioControl.MediaEnded += _mediaEndedHandler;

                // A failed playback is treated like its end, so the animation still stops and the
                // callback still runs.
                _mediaFailedHandler = (obj, e) => {
                    onMediaEnded (afterPlayerCallback);
                    if (DebugLog.IsDebug) {
                        DebugLog.LogDebugMessage ("Exception when playing media file => " + e.ErrorException.Message);
                    }
                };
                _audioControl.MediaFailed += _mediaFailedHandler;

                _audioControl.Play ();
            }
            catch (Exception e) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage ("Exception on PlayAudio() => " + e.Message);
                }
            }
        }

        /// <summary>
        /// Shows the first frame and stops the animation and audio, then closes the media and
        /// invokes the callback with a null sender and null arguments. If the animation was already
        /// stopped, ResetAnimation does nothing, and only the close and the callback happen.
        /// </summary>
        private void onMediaEnded (EventHandler afterPlayerCallback) {
            try {
                ResetAnimation (stop: true);
                _audioControl.Close ();

                if (afterPlayerCallback != null) {
                    afterPlayerCallback.Invoke (null, null);
                }
            }
            catch (Exception e) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage ("Exception on onMediaEnded() => " + e.Message);
                }
            }
        }
    }
}
