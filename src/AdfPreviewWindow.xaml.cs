/*
 * Shows scanned images for review before bulk recognition, so the user can delete cards and choose
 * front and back languages before OK queues what is left. OnLoaded fills the gallery, pairing even
 * and odd paths in double-sided mode. A one-shot 100 ms timer then clears the initial selection,
 * reveals the gallery and enables OK. After OK, canClose is false until OnAutoRecogCompleted.
 * Meanwhile OnCardInserted advances the progress bar only for ids this window queued. Closing
 * unsubscribes from the global events and requests a refresh of all category counts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WSABaseUI;
using WSAScanWzd.PhotoViewer;
using WSBKernel;
using WSBSystem;
using WSBUtility;

namespace WSAScanWzd;

/// <summary>
///   AdfPreviewWindow.xaml 的交互逻辑
/// </summary>
public partial class AdfPreviewWindow {
  public bool IsDoubleSide { get; }

  private readonly string[] cardList;
  private string[] frontCards;
  private string[] backCards;
  private readonly HashSet<ulong> recognizeIds = new HashSet<ulong>();

  /// <summary>
  /// True at first, so Cancel and the close box work until OK starts queuing.
  /// </summary>
  private bool canClose = true;

  public AdfPreviewWindow(string[] cardList, bool isDoubleSide) {
    InitializeComponent();
    GetSystem.GetEvent().OnAutoRecogCompleted += OnAutoRecogCompleted;
    GetSystem.GetEvent().OnCardInserted       += OnCardInserted;
    gallery.Visibility                        =  Visibility.Collapsed;
    btnOk.IsEnabled                           =  false;
    this.cardList                             =  cardList;
    IsDoubleSide                              =  isDoubleSide;
    progressBarEx.Visibility                  =  Visibility.Collapsed;
  }

  private void BtnOk_OnClick(object sender, RoutedEventArgs e) {
    // With every card deleted there is nothing to queue, so the window closes at once.
    if (gallery.Photos.Count == 0 && gallery.BackPhotos.Count == 0) {
      canClose = true;
      Close();
      return;
    }

    btnOk.IsEnabled = btnCancel.IsEnabled = comboLanguage.IsEnabled = false;
    canClose                                                        = false;
    progressBarEx.Visibility                                        = Visibility.Visible;
    progressBarEx.LabelShowMode                                     = XProgressBarEx.ShowMode.PERCENT;
    // The cards left in the gallery are queued and counted, front and back paths by position.
    progressBarEx.Maximum                                           = gallery.Photos.Count;
    progressBarEx.ShowInTaskBar                                     = true;
    progressBarEx.Value                                             = 0;

    for (int i = 0; i < gallery.Photos.Count; i++) {
      if (IsDoubleSide) {
        // Relies on BackPhotos holding one entry per front at the same index, which
        // DeleteSelectedImage keeps by removing both.
        lock (recognizeIds) recognizeIds.Add(AddCurrCardToReg(gallery.Photos[i].Path, gallery.BackPhotos[i].Path));
      }
      else {
        lock (recognizeIds) recognizeIds.Add(AddCurrCardToReg(gallery.Photos[i].Path));
      }
    }
  }

  private void BtnCancel_OnClick(object sender, RoutedEventArgs e) {
    Close();
  }

  private void OnLoaded(object sender, RoutedEventArgs e) {
    InitLanguageSetting();
    ShowDoubleSide(IsDoubleSide);
    if (IsDoubleSide) {
      // Rounds down to an even count. For example, 7 paths give 6 files and 3 pairs, and the
      // seventh path is not shown.
      int fileLen = (cardList.Length / 2) * 2;
      int   len   = fileLen / 2;
      frontCards = new string[len];
      backCards  = new string[len];

      int index = 0;
      for (int i = 0; i < fileLen; i += 2) {
        frontCards[index] = cardList[i];
        gallery.Photos.Add(new Photo(frontCards[index]));
        if (i + 1 <= cardList.Length) {
          backCards[index] = cardList[i + 1];
          gallery.BackPhotos.Add(new Photo(backCards[index]));
        }
        index++;
      }
    }
    else {
      frontCards = cardList;
      backCards  = null;
      gallery.Photos.AddFiles(frontCards);
    }

    // The timer fires once because SelectTimer_Tick stops it; OK stays disabled until then.
    var selectTimer = new DispatcherTimer();
    selectTimer.Interval =  new TimeSpan(0, 0, 0, 0, 100);
    selectTimer.Tick     += SelectTimer_Tick;
    selectTimer.Start();
  }

  private void SelectTimer_Tick(object sender, EventArgs e) {
    var selectTimer = sender as DispatcherTimer;
    selectTimer?.Stop();
    gallery.PhotosListBox.UnselectAll();
    gallery.BackPhotosListBox.UnselectAll();
    gallery.Visibility = Visibility.Visible;
    btnOk.IsEnabled    = true;
  }

  private void OnClosing(object sender, CancelEventArgs e) {
    if (!canClose) {
      e.Cancel = true;
    }
    else {
      GetSystem.GetEvent().OnAutoRecogCompleted -= OnAutoRecogCompleted;
      GetSystem.GetEvent().OnCardInserted       -= OnCardInserted;
      GetSystem.GetEvent().NotifyUpdateAllCategoryNumber(null, null);
    }
  }

  private void DeleteSelectedImage() {
    // The selected card goes: the selected photo, whichever list holds it, and with two sides the
    // photo at the same position in the other list.
    int index = gallery.PhotosListBox.SelectedIndex >= 0 ? gallery.PhotosListBox.SelectedIndex : gallery.BackPhotosListBox.SelectedIndex;
    if (index >= 0) {
      gallery.Photos.RemoveAt(index);
      if (IsDoubleSide)
        gallery.BackPhotos.RemoveAt(index);
    }
  }

  /// <summary>
  /// Only ids queued by BtnOk_OnClick advance the progress bar; the update is marshalled to the UI
  /// thread.
  /// </summary>
  private void OnCardInserted(object sender, CardEventArgs e) {
    bool isOwnCard;
    lock (recognizeIds) isOwnCard = recognizeIds.Contains(e.ulRecogID);
    if (isOwnCard) {
      Dispatcher.Invoke(() => { progressBarEx.Value++; });
    }
  }

  /// <summary>
  /// Waits 500 ms on the raising thread, then sets canClose before Close so OnClosing lets the
  /// window go.
  /// </summary>
  private void OnAutoRecogCompleted(object sender, EventArgs e) {
    Thread.Sleep(500);
    canClose = true;
    Dispatcher.Invoke(() => {
      progressBarEx.ForceHideTaskbarProgress();
      Close();
    });
  }

  /// <summary>
  /// The back file is used only in double-sided mode. Both charsets are read from the language
  /// combos at the moment of queuing, and the category is the current add category.
  /// </summary>
  private ulong AddCurrCardToReg(string frontFile, string backFile = null) {
    var recogParam = new XRecogParam();
    recogParam.FrontFile = frontFile;
    if (IsDoubleSide)
      recogParam.BackFile = backFile;

    recogParam.FrontCharset = GetCharSet(true);
    recogParam.BackCharset = GetCharSet(false);
    recogParam.CateID = GetSystem.GetGlobalObj().CardCollection.GetCurrentAddCategoryID();
    recogParam.LabelID = GetSystem.GetGlobalObj().CardCollection.GetCurrentLabel();
    recogParam.Success = false;
    recogParam.IsDirectScan = false;
    recogParam.IsInsertToDB = true;
    recogParam.AddCardSource = MatomoAnalytics.PADD_CARD_SOURCE.ADD_CARD_ADF_BULK;
    return GetSystem.AutoRecogCardtoDB(recogParam, false, true);
  }

  /// <summary>
  /// Fills both combos from the kernel set and selects the entries matching the project's LangFront
  /// and LangBack. A side with no match falls back to the first entry.
  /// </summary>
  private void InitLanguageSetting() {
    for (int i = 0; i < GetSystem.GetKernelSet(true).LangCount; i++) {
      WSCharSet charSet = GetSystem.GetKernelSet(true)[i];
      comboLanguage.Items.Add(charSet);
      comboLanguageBack.Items.Add(charSet);

      if (GetSystem.GetCurrProject().LangFront == GetSystem.GetKernelSet(true)[i].uID) {
        comboLanguage.SelectedIndex = i;
      }

      if (GetSystem.GetCurrProject().LangBack == GetSystem.GetKernelSet(true)[i].uID) {
        comboLanguageBack.SelectedIndex = i;
      }
    }

    if (comboLanguage.SelectedIndex < 0 && comboLanguage.Items.Count > 0)
      comboLanguage.SelectedIndex = 0;
    if (comboLanguageBack.SelectedIndex < 0 && comboLanguageBack.Items.Count > 0)
      comboLanguageBack.SelectedIndex = 0;
  }

  /// <summary>
  /// Returns the uID of the entry currently selected in the front or back combo.
  /// </summary>
  private WRECOG_CharSet GetCharSet(bool bFront) {
    if (bFront) return ((WSCharSet)comboLanguage.SelectedItem).uID;
    else        return ((WSCharSet)comboLanguageBack.SelectedItem).uID;
  }

  private static WSSystem GetSystem {
    get { return WSSystem.GetSystem(); }
  }

  private void BtnDelete_OnClick(object sender, RoutedEventArgs e) {
    DeleteSelectedImage();
  }

  private void OnPreviewKeyDown(object sender, KeyEventArgs e) {
    if (e.Key == Key.Delete) {
      DeleteSelectedImage();
    }
  }

  /// <summary>
  /// The back column gets Auto width when hidden, so the collapsed list takes no space, and one
  /// star when shown, so the two lists share the gallery width.
  /// </summary>
  private void ShowDoubleSide(bool isDoubleSide)
  {
    if (isDoubleSide)
    {
      labelLanguageBack.Visibility = Visibility.Visible;
      comboLanguageBack.Visibility = Visibility.Visible;
      gallery.BackPhotosListBox.Visibility = Visibility.Visible;
      gallery.separator.Visibility = Visibility.Visible;
      gallery.backPhotoColumn.Width = new GridLength(1, GridUnitType.Star);
    }
    else
    {
      labelLanguageBack.Visibility = Visibility.Collapsed;
      comboLanguageBack.Visibility = Visibility.Collapsed;
      gallery.BackPhotosListBox.Visibility = Visibility.Collapsed;
      gallery.separator.Visibility = Visibility.Collapsed;
      gallery.backPhotoColumn.Width = new GridLength(0, GridUnitType.Auto);
    }
  }
}
