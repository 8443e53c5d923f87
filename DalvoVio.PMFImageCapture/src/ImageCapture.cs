/*
 * Hands camera frames to a reading loop one at a time, keeping one capture in flight on the native
 * preview renderer. The first request of a reading waits until CameraReady supplies the renderer,
 * or until Finished or Abort cancels the wait. After that, each request returns the stored frame
 * and at once asks the renderer for the next one. A request waits at most 500 ms for a fresh
 * frame, so it can return a null or already returned image. Finished and Abort clear readiness so
 * that the next reading repeats the camera handshake.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using DalvoVio.Imaging.Enums;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using JalmeTix.Imaging.PointModel;

namespace DalvoVio.PMFImageCapture
{
	[MvvmCross.Preserve(AllMembers = true)]
	public class ImageCapture<TImage> : IImageCapture<TImage>
		where TImage : class
	{
		readonly ILogger<ImageCapture<TImage>> _log;

		bool _cameraReady;

		CancellationTokenSource _imageCaptureCancelled;
		TaskCompletionSource<bool> _imageCaptureCompletion;

		TImage _latestImage;
		/// <summary>
		/// Set true only by the capture callback and cleared on each hand-out, so a request waits
		/// only when no new frame has arrived since the last one.
		/// </summary>
		bool _latestImageValid;

		INativeScanPreviewRenderer<TImage> _nativeRenderer;

		TaskCompletionSource<bool> _showViewModelCompletion;
		/// <summary>
		/// Lets only one caller wait for the camera; a second request during that wait gets null.
		/// </summary>
		bool _showViewModelRequested;

		public ImageCapture(ILogger<ImageCapture<TImage>> logger)
		{
			_log = logger;

			_showViewModelCompletion = new TaskCompletionSource<bool>();
			_imageCaptureCompletion = new TaskCompletionSource<bool>();
			_imageCaptureCancelled = new CancellationTokenSource();
		}

		public bool IsFocusing { get; set; }

		public void UpdateProgress(double progress)
		{
			if (_nativeRenderer != null)
				_nativeRenderer.ScanPreviewView.Progress = progress;
		}

		public void UpdateCurrentFrame(EResultPMF currentFrame)
		{
			if (_nativeRenderer != null)
				_nativeRenderer.ScanPreviewView.CurrentFrame = currentFrame;
		}

		public void UpdateScannerState(ScannerState state)
		{
			if (_nativeRenderer != null)
				_nativeRenderer.ScanPreviewView.State = state;
		}

		public async Task<ImageCaptureData<TImage>> GetCapturedImage(ReaderModel readerModel)
		{
			_log.LogTrace("ImageCapture Image Requested");

			if (!_cameraReady)
			{
				// When the reader does not permit a result, the camera is not started at all.
				if (!readerModel.PermitReadResult)
				{
					return null;
				}

				if (!_showViewModelRequested)
				{
					_showViewModelRequested = true;

					_showViewModelCompletion = new TaskCompletionSource<bool>();

					_log.LogTrace("ImageCapture Camera Ready - Awaiting");
					// CameraReady completes this with true, while Finished or Abort complete it
					// with false.
					if (!await _showViewModelCompletion.Task)
					{
						return null;
					}
					_log.LogTrace("ImageCapture Camera Ready - Done");

					_imageCaptureCompletion = new TaskCompletionSource<bool>();

                    GetAnotherImage();
                }
                else
                {
                    return null;
                }
			}

			if (_latestImage == null || !_latestImageValid)
			{
                _latestImageValid = false;

                _log.LogTrace("Awaiting ImageCapture - Start");

                _imageCaptureCancelled = new CancellationTokenSource();
                // Finished and Abort cancel the delay, which ends the wait early; WhenAny does not
                // throw for a cancelled task, so the method goes on and returns whatever frame is
                // stored.
                await Task.WhenAny(_imageCaptureCompletion.Task, Task.Delay(TimeSpan.FromMilliseconds(500), _imageCaptureCancelled.Token));

                _log.LogTrace("Awaiting ImageCapture - End");
            }

            _latestImageValid = false;

			// A new completion source is made before the capture starts, so the callback completes
			// the one that the next request will wait on.
			_imageCaptureCompletion = new TaskCompletionSource<bool>();

			GetAnotherImage();

            return new ImageCaptureData<TImage>
			{
                ImageData = _latestImage
            };
		}

		public void CameraReady(object sender)
		{
			// The frame of the reading before is dropped, whether this runs before or after the
			// reading's first request, so that it is never handed to this reading.
			_latestImage = null;
			_cameraReady = true;

			_nativeRenderer = (INativeScanPreviewRenderer<TImage>) sender;

			// Finished or Abort may already have completed this source with false, and SetResult
			// would then throw.
			if (!_showViewModelCompletion.Task.IsCompleted &&
			    !_showViewModelCompletion.Task.IsCanceled &&
			    !_showViewModelCompletion.Task.IsFaulted)
			{
				_showViewModelCompletion.SetResult(true);
			}
		}

		public void Finished()
		{
			_showViewModelRequested = false;
			_showViewModelCompletion.TrySetResult(false);
			_imageCaptureCancelled?.Cancel();
			_cameraReady = false;
			_nativeRenderer?.TurnOffFlash();
			_log.LogInformation("PMFImageCapture: Finished");
		}

		/// <summary>
		/// Resets the same state as Finished, except that the flash is left as it is.
		/// </summary>
		public void Abort()
		{
			_showViewModelRequested = false;
			_showViewModelCompletion.TrySetResult(false);
			_imageCaptureCancelled?.Cancel();
			_cameraReady = false;
			_log.LogInformation("PMFImageCapture: Aborted");
		}

		void GetAnotherImage()
		{
			_log.LogTrace("GetAnotherImage Started");
			
			_latestImageValid = false;
			// The callback stores the frame and completes whichever completion source is current
			// when it runs.
			_nativeRenderer.CaptureImage(image =>
			{
				_log.LogTrace("GetAnotherImage Finished");
				_latestImage = image;
				_latestImageValid = true;
				_imageCaptureCompletion.TrySetResult(true);
			});
		}
	}
}
