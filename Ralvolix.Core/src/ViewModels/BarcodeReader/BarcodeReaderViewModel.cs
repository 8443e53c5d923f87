/*
 * Runs a barcode scan screen that hands a string back to its caller when it closes. Prepare takes
 * optional filters, ViewAppeared turns scanning on, and each ZXing result goes through
 * ScanningComplete. ScanningComplete keeps the text before the first underscore and closes with it
 * only if it passes the filters. A rejected code raises a confirm prompt through ErrorInteraction,
 * where declining closes with null, as CloseCommand does.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvolix.Core.ViewModels.Base;
using Microsoft.Extensions.Logging;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials.Interfaces;
using ZXing;
namespace Ralvolix.Core.ViewModels.BarcodeReader;
using System.Collections.Generic;

using System.Linq;



public class BarcodeReaderViewModel : MvxNavigationViewModel<BarcodeReaderParameter, string>
{
  private MvvmCross.Navigation.IMvxNavigationService _navigationService;
  private Xamarin.Essentials.Interfaces.IMainThread _mainThread;
  private bool _invalidBarcodeScanned;
  private bool _isScanning;
  public MvvmCross.ViewModels.IMvxInteraction<BaseConfirmAction> ErrorInteraction
  {
    get => _errorInteraction;
  }

  /// <summary>
  /// A new binder is built on each read, looking up texts under the "Ralvolix.Core" namespace and
  /// this class's name.
  /// </summary>
  public MvvmCross.Localization.IMvxLanguageBinder TextSource
  {
    get => new MvxLanguageBinder("Ralvolix.Core", GetType().Name);
  }

  public string ValidationRegex
  {
    get;
    set;
  }

  public List<string>? ValidStrings
  {
    get;
    set;
  }

  public BarcodeReaderViewModel(Xamarin.Essentials.Interfaces.IMainThread mainThread, Microsoft.Extensions.Logging.ILoggerFactory logFactory, MvvmCross.Navigation.IMvxNavigationService navigationService) : base(logFactory, navigationService)
  {
    _mainThread = mainThread;
    _navigationService = navigationService;
    ScanningCompleteCommand = new AsyncCommand<Result>(ScanningComplete);
    CloseCommand = new AsyncCommand(AbortScan);
  }

  private async Task ScanningComplete(ZXing.Result result)
  {
    Log.LogTrace("Barcode Scan Complete: {@Result}", result);
    try
    {
      // Splitting on '_' keeps the first part, so "ABC_123" gives "ABC", and text without an
      // underscore is kept whole.
      var testType = result.Text.Split('_')[0];
      if (string.IsNullOrWhiteSpace(testType))
      {
        await ErrorScan();
        return;
      }

      // Regex.Match finds a match anywhere in the text unless the pattern is anchored; a blank
      // pattern skips this check.
      if (!string.IsNullOrWhiteSpace(ValidationRegex) && !Regex.Match(testType, ValidationRegex).Success)
      {
        await ErrorScan();
        return;
      }

      // A null list skips this check; Contains compares exactly, case included.
      if (ValidStrings != null && !ValidStrings.Contains(testType))
      {
        await ErrorScan();
        return;
      }

      IsScanning = false;
      await NavigationService.Close<string>(this, testType);
    }
    catch (Exception)
    {
      // Any exception, such as a null result or an invalid pattern, raises the invalid flag for
      // four seconds and leaves IsScanning unchanged.
      InvalidBarcodeScanned = true;
      await Task.Delay(TimeSpan.FromSeconds(4));
      InvalidBarcodeScanned = false;
    }
  }

  public bool InvalidBarcodeScanned
  {
    get => _invalidBarcodeScanned;
    set => SetProperty(ref _invalidBarcodeScanned, value);
  }

  public bool IsScanning
  {
    get => _isScanning;
    set => SetProperty(ref _isScanning, value);
  }

  public System.Windows.Input.ICommand ScanningCompleteCommand
  {
    get;
  }

  public System.Windows.Input.ICommand CloseCommand
  {
    get;
  }

  public override void ViewAppeared()
  {
    IsScanning = true;
  }

  public override void Prepare(BarcodeReaderParameter parameter)
  {
    // A null ValidStrings or a blank ValidationRegex turns off that filter.
    ValidStrings = parameter.ValidStrings;
    ValidationRegex = parameter.ValidationRegex;
  }

  private async Task AbortScan()
  {
    await NavigationService.Close<string>(this, null);
  }

  /// <summary>
  /// Exposed through ErrorInteraction; each rejected scan raises it once.
  /// </summary>
  private MvvmCross.ViewModels.MvxInteraction<Ralvolix.Core.ViewModels.Base.BaseConfirmAction> _errorInteraction = new MvvmCross.ViewModels.MvxInteraction<Ralvolix.Core.ViewModels.Base.BaseConfirmAction>();
  private async Task ErrorScan()
  {
    var title = TextSource.GetText("ErrorTitle");
    var message = TextSource.GetText("ErrorMessage");
    var confirm = TextSource.GetText("ErrorConfirm");
    var cancel = TextSource.GetText("ErrorCancel");
    // Only declining closes the screen with null; confirming does nothing here and leaves
    // IsScanning as it was.
    var request = new BaseConfirmAction
    {
      ConfirmCallback = async ok =>
      {
        if (!ok)
        {
          await AbortScan();
        }
      },
      Title = title,
      Message = message,
      Confirm = confirm,
      Cancel = cancel
    };
    // Raised on the main thread, so ErrorScan returns before the user answers.
    _mainThread.BeginInvokeOnMainThread(() => _errorInteraction.Raise(request));
  }
}
