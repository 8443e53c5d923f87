/*
 * Describes one onboarding carousel page with a template type, page number, image and up to four
 * text keys. Each Text property turns its key into localized text through a text provider from the
 * MvvmCross container, always under the "OnboardingViewModel" type name and an empty namespace. A
 * null or empty key gives an empty string without touching the provider.
 */
using MvvmCross;
using MvvmCross.Localization;
using Newtonsoft.Json;

namespace Ralvolix.Core.Models;

public class CarouselPageData
{
  /// <summary>
  /// Shared by all instances and filled on first use by the TextProvider property.
  /// </summary>
  private static MvvmCross.Localization.IMvxTextProvider _textProvider;

  public string TemplateType
  {
    get;
    set;
  }

  public int PageNumber
  {
    get;
    set;
  }

  public string PrimaryTextKey
  {
    get;
    set;
  }

  public string PrimaryText
  {
    get
    {
      return string.IsNullOrEmpty(PrimaryTextKey) ? string.Empty : TextProvider.GetText(string.Empty, "OnboardingViewModel", PrimaryTextKey);
    }
  }

  public string SecondaryTextKey
  {
    get;
    set;
  }

  public string SecondaryText
  {
    get
    {
      return string.IsNullOrEmpty(SecondaryTextKey) ? string.Empty : TextProvider.GetText(string.Empty, "OnboardingViewModel", SecondaryTextKey);
    }
  }

  public string TertiaryTextKey
  {
    get;
    set;
  }

  public string TertiaryText
  {
    get
    {
      return string.IsNullOrEmpty(TertiaryTextKey) ? string.Empty : TextProvider.GetText(string.Empty, "OnboardingViewModel", TertiaryTextKey);
    }
  }

  public string QuaternaryTextKet
  {
    get;
    set;
  }

  public string QuaternaryText
  {
    get
    {
      return string.IsNullOrEmpty(QuaternaryTextKet) ? string.Empty : TextProvider.GetText(string.Empty, "OnboardingViewModel", QuaternaryTextKet);
    }
  }

  public string Image
  {
    get;
    set;
  }

  /// <summary>
  /// Resolution happens only on the first lookup of a non-empty key, so the container must have an
  /// IMvxTextProvider registered by then.
  /// </summary>
  private static MvvmCross.Localization.IMvxTextProvider TextProvider
  {
    get => _textProvider ??= Mvx.IoCProvider.Resolve<IMvxTextProvider>();
  }
}
