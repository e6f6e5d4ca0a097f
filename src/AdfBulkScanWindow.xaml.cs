/*
 * Imports scanned card images in bulk by handing each card to the system's auto-recognition and
 * keeping the recognition ids it returns. The cards come either from a flat list of image paths or
 * from job objects that hold front/back pairs. Each constructor subscribes to the global
 * card-inserted and recognition-completed events and picks its own Loaded handler. The path-list
 * handler queues cards on the UI thread, while the job handler queues them on a BackgroundWorker
 * after shrinking oversized images. Card-inserted events that match a stored id advance the
 * progress bar. The completion event sets canClose and closes the window, and the Closing handler
 * then unsubscribes and cleans up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using WSABaseUI;
using WSBKernel;
using WSBSystem;
using WSBUtility;

namespace WSAScanWzd;

public partial class AdfBulkScanWindow {
  public bool IsDoubleSide { get; }
  private readonly string[] cardList;
  /// <summary>
  /// Holds the ids returned by AddCurrCardToReg. The loading code (UI or worker thread) writes it
  /// and OnCardInserted reads it from the event's thread, so each access is locked.
  /// </summary>
  private readonly HashSet<ulong> recognizeIds = new HashSet<ulong>();

  public string LastCardId { get; private set; }
  public int SuccessCount { get; private set; }
  public int FailCount { get; private set; }

  /// <summary>
  /// Starts false, so every close attempt is cancelled until recognition completes, nothing was
  /// queued, or the first image is rejected.
  /// </summary>
  private bool canClose = false;
  private readonly WRECOG_CharSet frontCharset;
  private readonly List<AvJob> jobs;
  private readonly string categoryId;
  /// <summary>
  /// Longest side, in pixels, allowed for job images; larger ones are rewritten in place by
  /// ConvertImageSize before they are queued.
  /// </summary>
  private const int ADF_MAX_LENGTH = 1600;

  [Obsolete]
  public AdfBulkScanWindow(string[] cardList, bool isDoubleSide, ushort charset) {
    InitializeComponent();
    GetSystem.GetEvent().OnAutoRecogCompleted += OnAutoRecogCompleted;
    GetSystem.GetEvent().OnCardInserted += OnCardInserted;
    Closing += AdfBulkScanWindow_Closing;
    this.cardList = cardList;
    IsDoubleSide = isDoubleSide;
    categoryId = GetSystem.GetGlobalObj().CardCollection.GetCurrentAddCategoryID();
    frontCharset = ParseCharSet(charset);
    Loaded += AdfBulkScanWindow_OnLoaded;
  }

  /// <summary>
  /// Job entry point: an empty categoryId falls back to the current add category. On this path
  /// frontCharset only appears in ParseCharSet's warning, because each pair supplies its own
  /// CharSet.
  /// </summary>
  public AdfBulkScanWindow(List<AvJob> jobs, string categoryId) {
    InitializeComponent();
    this.jobs = jobs;
    this.categoryId = categoryId;
    if (string.IsNullOrEmpty(categoryId))
      this.categoryId = GetSystem.GetGlobalObj().CardCollection.GetCurrentAddCategoryID();
    GetSystem.GetEvent().OnAutoRecogCompleted += OnAutoRecogCompleted;
    GetSystem.GetEvent().OnCardInserted += OnCardInserted;
    Closing += AdfBulkScanWindow_Closing;

    Loaded += AdfBulkScanWindow_OnLoaded2;
    hintLabel.Content = GetString(MLG_WSASCAN.strID.ID_NORVELIX_IMPORTING);
    frontCharset = GetSystem.GetCurrProject().LangFront;
  }

  /// <summary>
  /// Blocks closing until canClose is set, then stops listening to recognition, deletes the job
  /// files and refreshes the category counts once.
  /// </summary>
  private void AdfBulkScanWindow_Closing(object sender, CancelEventArgs e) {
    if (!canClose)
      e.Cancel = true;
    else {
      GetSystem.GetEvent().OnAutoRecogCompleted -= OnAutoRecogCompleted;
      GetSystem.GetEvent().OnCardInserted -= OnCardInserted;
      if (jobs is not null) {
        foreach (var j in jobs)
          j?.DeleteAllFiles();
      }
      GetSystem.GetEvent().NotifyUpdateAllCategoryNumber(this, null);
      WriteLog(WSBUtility.LOG_LEVEL.DEBUG, "AdfBulkScanWindow closing.");
    }
  }

  ///<summary>Load cards from file system</summary>
  private void AdfBulkScanWindow_OnLoaded(object sender, RoutedEventArgs e) {
    WriteLog(WSBUtility.LOG_LEVEL.DEBUG, "AdfBulkScanWindow loaded...");
    // Check if card sizes are respected.
    var len = GetImageMaxLength(cardList[0], out var _, out var _);
    if (len > GetSystem.GetProduct().ImageMaxLength) {
      WriteLog(WSBUtility.LOG_LEVEL.ERROR, "cardList[0] is too large!");
      canClose = true;
      Close();
      return;
    }

    string[] frontCards;
    string[] backCards;
    if (IsDoubleSide) {
      // In double-sided mode, even positions are fronts and odd positions are backs. For example,
      // 5 paths give total 2, with fronts [0],[2] and backs [1],[3], and path [4] is not queued.
      var total = cardList.Length / 2;
      frontCards = new string[total];
      backCards  = new string[total];
      for (var i = 0; i < total * 2; i += 2) {
        frontCards[i / 2] = cardList[i];
        if (i+1 < cardList.Length) backCards[i / 2] = cardList[i+1];
      }
    } else {
      frontCards = cardList;
      backCards  = null;
    }

    ProgressBarEx.LabelShowMode = XProgressBarEx.ShowMode.PERCENT;
    // Maximum is the number of cards, and each matching OnCardInserted adds one step.
    ProgressBarEx.Maximum       = frontCards.Length;
    ProgressBarEx.ShowInTaskBar = true;
    ProgressBarEx.Value         = 0;

    for (var i = 0; i < frontCards.Length; i++) {
      if (IsDoubleSide) {
        lock (recognizeIds) recognizeIds.Add(AddCurrCardToReg(frontCharset, frontCards[i], backCards[i]));
      } else {
        lock (recognizeIds) recognizeIds.Add(AddCurrCardToReg(frontCharset, frontCards[i]));
      }
    }
    // Nothing was queued (e.g. a single image in double-sided mode), so no completion event will
    // come to close the window.
    if (recognizeIds.Count == 0) {
      canClose = true;
      Close();
    }
    WriteLog(WSBUtility.LOG_LEVEL.DEBUG, "AdfBulkScanWindow loaded...done.");
  }

  ///<summary>Load cards from AVJ files</summary>
  private void AdfBulkScanWindow_OnLoaded2(object sender, RoutedEventArgs e) {
    WriteLog(WSBUtility.LOG_LEVEL.DEBUG, "AdfBulkScanWindow loaded2...");
    // Counts file pairs across all jobs. A pair skipped for a missing front still counts here but
    // never advances the bar.
    var total = 0;
    foreach (var j in jobs)
      total += j.Files.Count;
    WriteLog(WSBUtility.LOG_LEVEL.DEBUG, $"Importing {total} card pairs.");
    ProgressBarEx.LabelShowMode = XProgressBarEx.ShowMode.PERCENT;
    ProgressBarEx.Maximum       = total;
    ProgressBarEx.ShowInTaskBar = true;
    ProgressBarEx.Value         = 0;

    // Measuring, resizing and queuing run off the UI thread. RunWorkerCompleted is raised back on
    // the thread that started the worker.
    var bw = new BackgroundWorker();
    bw.DoWork             += LoadWorker_DoWork;
    bw.RunWorkerCompleted += LoadWorker_RunWorkerCompleted;
    bw.RunWorkerAsync();
    WriteLog(WSBUtility.LOG_LEVEL.DEBUG, "AdfBulkScanWindow loaded2...done.");
  }

  private void LoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
    // If every pair was skipped, no completion event will arrive, so the window closes itself
    // here.
    if (recognizeIds.Count == 0) {
      WriteLog(WSBUtility.LOG_LEVEL.WARN, "No any recognize id. Will close.");
      canClose = true;
      Close();
    }
    WriteLog(WSBUtility.LOG_LEVEL.DEBUG, "LoadWorker_RunWorkerCompleted.");
  }

  private void LoadWorker_DoWork(object sender, DoWorkEventArgs e) {
    WriteLog(WSBUtility.LOG_LEVEL.DEBUG, "LoadWorker_DoWork...");
    foreach (var j in jobs) {
      foreach (var p in j.Files) {
        p.FixSide();
        if (!File.Exists(p.FrontFile)) {
          WriteLog(WSBUtility.LOG_LEVEL.ERROR, "Card " + p.FrontFile + " does not exist!");
          // FailCount is written from the worker thread; recognizeIds is shared with the event
          // handler, so it is only touched under its lock.
          FailCount++;
          continue;
        }
        var len = GetImageMaxLength(p.FrontFile, out var w, out var h);
        // For example, a 3200x2000 image has a longest side of 3200, which exceeds 1600, so
        // ConvertImageSize rewrites it as 1600x1000.
        if (len > ADF_MAX_LENGTH) {
          WriteLog(WSBUtility.LOG_LEVEL.WARN, "Card " + p.FrontFile + " is too large!");
          ConvertImageSize(p.FrontFile, w, h, ADF_MAX_LENGTH);
        }
        // The back side is optional; an empty BackFile queues a front-only card.
        if (!string.IsNullOrEmpty(p.BackFile)) {
          len = GetImageMaxLength(p.BackFile, out w, out h);
          if (len > ADF_MAX_LENGTH) {
            WriteLog(WSBUtility.LOG_LEVEL.WARN, "Card " + p.BackFile + " is too large!");
            ConvertImageSize(p.BackFile, w, h, ADF_MAX_LENGTH);
          }
        }
        WriteLog(WSBUtility.LOG_LEVEL.DEBUG, "Recognizeing pair: front=" + p.FrontFile + ", back=" + p.BackFile + ".");
        lock (recognizeIds) recognizeIds.Add(AddCurrCardToReg(ParseCharSet(p.CharSet), p.FrontFile, p.BackFile));
      }
    }
    WriteLog(WSBUtility.LOG_LEVEL.DEBUG, "LoadWorker_DoWork...done.");
  }

  /// <summary>
  /// The event fires for every recognized card in the system, and only ids queued by this window
  /// are counted. LastCardId takes the last card in the event's list and keeps its old value if
  /// that list is empty or its last entry is null.
  /// </summary>
  private void OnCardInserted(object sender, CardEventArgs e) {
    bool isOwnCard;
    lock (recognizeIds) isOwnCard = recognizeIds.Contains(e.ulRecogID);
    if (isOwnCard) {
      Dispatcher.Invoke(() => { ProgressBarEx.Value++; });
      LastCardId = e.rCardList.LastOrDefault()?.CardID ?? LastCardId;
      SuccessCount++;
    }
  }

  /// <summary>
  /// Runs on the raising thread, pausing 500 ms before closing. canClose is set before Close so the
  /// Closing handler does not cancel.
  /// </summary>
  private void OnAutoRecogCompleted(object sender, EventArgs e) {
    Thread.Sleep(500);
    WriteLog(WSBUtility.LOG_LEVEL.DEBUG, "AutoRecog completed.");
    canClose = true;
    Dispatcher.Invoke(() => {
      ProgressBarEx.ForceHideTaskbarProgress();
      Close();
    });
  }

  /// <summary>
  /// Charsets are resolved only when a back file is present. If the front charset is unknown and
  /// the project's back language is known, front and back both use the project's back language.
  /// Otherwise the back side takes fCharset. Without a back file only FrontCharset is set. The
  /// returned id is what OnCardInserted matches.
  /// </summary>
  private ulong AddCurrCardToReg(WRECOG_CharSet fCharset, string frontFile, string backFile = null) {
    var recogParam = new XRecogParam();
    recogParam.FrontFile = frontFile;
    if (!string.IsNullOrEmpty(backFile)) {
      recogParam.BackFile = backFile;
      if (fCharset == WRECOG_CharSet.RECOG_CHARSET_UNKNOWN && GetSystem.GetCurrProject().LangBack != WRECOG_CharSet.RECOG_CHARSET_UNKNOWN) {
        fCharset = GetSystem.GetCurrProject().LangBack;
        recogParam.BackCharset = GetSystem.GetCurrProject().LangBack;
      }
      else if (fCharset != WRECOG_CharSet.RECOG_CHARSET_UNKNOWN && GetSystem.GetCurrProject().LangBack == WRECOG_CharSet.RECOG_CHARSET_UNKNOWN) {
        recogParam.BackCharset = fCharset;
      }
      else {
        recogParam.BackCharset = fCharset;
      }
    }
    recogParam.FrontCharset = fCharset;

    recogParam.CateID = categoryId;
    recogParam.LabelID = GetSystem.GetGlobalObj().CardCollection.GetCurrentLabel();
    recogParam.Success = false;
    recogParam.IsDirectScan = false;
    recogParam.IsInsertToDB = true;
    recogParam.AddCardSource = MatomoAnalytics.PADD_CARD_SOURCE.ADD_CARD_ADF_BULK;
    return GetSystem.AutoRecogCardtoDB(recogParam, false, false);
  }

  ///<summary>Parse charset, fallback to the project's front charset if invalid</summary>
  private WRECOG_CharSet ParseCharSet(ushort charset) {
    var c = (WRECOG_CharSet)charset;
    if (Enum.IsDefined(typeof(WRECOG_CharSet), c) && c != WRECOG_CharSet.UNKOWN)
      return c;
    WriteLog(WSBUtility.LOG_LEVEL.WARN, string.Format("charset is {0}, using default charset {1}.", charset, frontCharset));
    return GetSystem.GetCurrProject().LangFront;
  }

  ///<summary>Get the longer side of an image</summary>
  private static int GetImageMaxLength(string path, out int width, out int height) {
    height = width = 0;
    if (!File.Exists(path)) return 0;
    try {
      using var stream = new FileStream(path, FileMode.Open, FileAccess.Read);
      var        img    = new BitmapImage();
      img.BeginInit();
      img.StreamSource = stream;
      img.CacheOption  = BitmapCacheOption.OnLoad;
      img.EndInit();
      img.Freeze();
      height = img.PixelHeight;
      width  = img.PixelWidth;
      return Math.Max(img.PixelHeight, img.PixelWidth);
    } catch (Exception e) {
      WriteLog(WSBUtility.LOG_LEVEL.FATAL, "Failed to load image: " + e.Message);
      return 0;
    }
  }

  /// <summary>
  /// The whole file is read into memory and the reader closed before the same path is overwritten.
  /// The result is always JPEG. Returns true also when no resize was needed, and false for an empty
  /// path, a missing or empty file, or any exception.
  /// </summary>
  private static bool ConvertImageSize(string path, int origWidth, int origHeight, int maxLength) {
    if (string.IsNullOrEmpty(path)) return false;
    if (!File.Exists(path)) return false;
    try {
      var       reader   = new BinaryReader(File.Open(path, FileMode.Open));
      var       fileInfo = new FileInfo(path);
      if (fileInfo.Length == 0) return false;
      var sourceImageData = reader.ReadBytes((int)fileInfo.Length);
      reader.Close();
      reader.Dispose();
      var sourceLength = Math.Max(origWidth, origHeight);
      if (sourceLength > maxLength) {
        // The same ratio scales both sides to keep the aspect ratio. For example, with maxLength
        // 1600 and a 4000x3000 image, the ratio is 0.4, giving 1600x1200.
        var ratio = (double)maxLength / sourceLength;
        var resizedWidth = Convert.ToInt32(origWidth * ratio);
        var resizedHeight = Convert.ToInt32(origHeight * ratio);
        var img = new BitmapImage();
        img.BeginInit();
        img.StreamSource     = new MemoryStream(sourceImageData);
        img.DecodePixelWidth = resizedWidth;
        img.DecodePixelHeight = resizedHeight;
        img.CacheOption      = BitmapCacheOption.OnLoad;
        img.EndInit();
        img.Freeze();
        var encoder = new JpegBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(img));
        using var fileStream = new FileStream(path, FileMode.Create);
        encoder.Save(fileStream);
      }
      return true;
    }
    catch (Exception e) {
      WriteLog(WSBUtility.LOG_LEVEL.FATAL, "Failed to resize image: " + e.Message);
    }
    return false;
  }

  /// <summary>
  /// Every log line from this window goes under the "AdfImport" tag.
  /// </summary>
  private static void WriteLog(WSBUtility.LOG_LEVEL level, string log) =>
    GetSystem.WriteLog("AdfImport", level, log);
  
  private static WSBSystem.WSSystem GetSystem {
    get { return WSSystem.GetSystem(); }
  }

  private static string GetString(MLG_WSASCAN.strID id) =>
    GetSystem.GetUIString("WSASCAN.MLG", (int)id);
}
