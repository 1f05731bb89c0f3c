/*
 * Builds printable lists for coupon credit requests as WPF drawing visuals and turns them into XPS
 * packages. Each public Create method takes a lock on DT.ASEntities. It then calls a matching
 * Visuals method that lays out rows page by page. That method opens a new visual whenever the
 * running PosY would pass MAX_HEIGHT (980), redraws the page headings, and finally hands its
 * visuals and their drawing contexts to CreatePackage. CreatePackage adds the footer, page numbers
 * and demo mark to each page, writes the pages into the in-memory package kept in _ms and
 * _package, and raises DocumentEvent. MergeXPS and MergePages join several XPS byte arrays into
 * one zipped document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Data.SqlClient;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.IO.Compression;
using DAL;
using System.Windows.Documents.Serialization;
using System.Printing;
using System.Threading;
using System.Reflection;
using BLL.XPSOpt;
using SelsaVio;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace BLL
{
    /// <summary>
    /// Keeps the state of the most recently built document between calls: its stream, package, pack
    /// URI and page count. GetXpsDocument, GetDocumentBytes and GetDocumentBitmapThumb read that
    /// state later. Each new build replaces it, so one instance holds one current document at a
    /// time. The per-list inputs (Anforderungen, Anforderung, CouponPositionen,
    /// ProtokollPositionen) must be set before the matching Create method runs.
    /// </summary>
    public class ListenBO
    {
        /// <summary>
        /// Public and mutable, unlike the layout constants around it. SetNoPreviewDocuments raises
        /// it to int.MaxValue.
        /// </summary>
        public int PREVIEW_PAGECOUNT = 4;
        /// <summary>
        /// Column x positions for the Einzelnachweis table, each added to OFFSET_X (40). The MwSt
        /// column lands at 40 + 470 = 510. The Verrechnungswert column lands at 40 + 680 = 720, the
        /// same MAX_WIDTH anchor the header uses for that column. The _C variants serve the header
        /// and the plain ones serve DrawENWLine. Both pairs hold the same values, so captions and
        /// rows line up; change them together.
        /// </summary>
        private const int ENW_X_Uhrzeit = 88;
        private const int ENW_X_BelegNr = 95;
        private const int ENW_X_PZN_C = 150;
        private const int ENW_X_Bezeichnung_C = 195;
        private const int ENW_X_PZN = 150;
        private const int ENW_X_Bezeichnung = 195;
        private const int ENW_X_MWST = 470;
        private const int ENW_X_Abgabemenge = 510;
        private const int ENW_X_VerrechnungsPreis = 585;
        private const int ENW_X_VerrechnungsWert = 680;

        /// <summary>
        /// Custom format with digit grouping, read in the current culture. The value 1234.5 prints
        /// as € 1.234,50 under German settings and as € 1,234.50 under invariant settings. The
        /// final 0 before the decimals keeps a leading zero, so 0.5 prints with 0 before the
        /// separator.
        /// </summary>
        public const string EURO_FORMAT = "€ ###,###,##0.00";
        /// <summary>
        /// Step widths between the Gutschriftsanforderung columns, added one after another by
        /// DrawLineHeader_Anforderung and DrawPosition. Starting from OFFSET_X 40, the captions
        /// fall at 40, 170, 210, 260 and 310. MwSt, Menge, V-Preis and V-Wert follow at 565, 610,
        /// 665 and 720, so the last value column ends at MAX_WIDTH. Changing one width shifts every
        /// column after it, in both header and rows.
        /// </summary>
        private const int OFFSET_X_ZEITRAUM = 130;
        private const int OFFSET_X_POSNR = 40;
        private const int OFFSET_X_TYP = 50;
        private const int OFFSET_X_BEZEICHNUNG = 50;
        private const int OFFSET_X_MWST = 255;
        private const int OFFSET_X_MENGE = 45;
        private const int OFFSET_X_VPREIS = 55;
        private const int OFFSET_X_VWERT = 55;
        private const bool RECHTSBUENDIG = true;

        /// <summary>
        /// The current document's package and the memory stream behind it. VisualsToXPS and
        /// DisplayXPS replace both. GetXpsDocument and GetDocumentBytes read them, so they only
        /// ever describe the last document built.
        /// </summary>
        private Package _package;
        private MemoryStream _ms;

        /// <summary>
        /// The page margins act twice. CreateNewEmptyVisual sets them as each visual's Offset, and
        /// most drawing calls also place text at x = OFFSET_X. Left-aligned text therefore sits 40
        /// + 40 = 80 units from the page edge.
        /// </summary>
        private const int OFFSET_X = 40;
        private const int OFFSET_Y = 50;
        /// <summary>
        /// The watermark text for a cancelled request. CreateAnforderung uses it on its own, while
        /// DrawWasserzeichenEnw appends it on a new line after any other watermark text.
        /// </summary>
        public const string STORNIERT = "Storniert! ";
        /// <summary>
        /// MAX_HEIGHT is the lowest y that content may reach inside a visual, and every page-break
        /// test compares the next row's bottom with 980. The footer is drawn below that limit at y
        /// 1030. MAX_WIDTH is the right edge of the tables and the anchor for totals and the last
        /// column.
        /// </summary>
        private const int MAX_HEIGHT = 980;
        private const int MAX_WIDTH = 720;
        private const int MINUSRECHTS = 0;


        /// <summary>
        /// Holds one stamp per ListenArt. IsUpToDate compares against it, SaveStatus replaces the
        /// entry and ClearStatus removes it. Tuples cannot be changed, so an update always removes
        /// the old pair and adds a new one.
        /// </summary>
        private List<System.Tuple<ListenArt, string>> ListenStatus = new List<Tuple<ListenArt, string>>();

        /// <summary>
        /// Keys for Sortierungen and Sortierung. GetSortierung turns them into the German phrase
        /// for display, and GetFilter turns them into the filter stamp.
        /// </summary>
        public const int SORTIERUNG_ERFASSUNGSREIHENFOLGE = 1;
        public const int SORTIERUNG_DATUM = 2;
        public const int SORTIERUNG_BELEG = 3;

        private const int OPTIMIZATION_LINECOUNT = 600;
        private const int OPTIMIZATION_PAGECOUNT = 50;

        /// <summary>
        /// ANSCHRIFT_HEIGHT is the y where headings start on follow-up pages, just below the two
        /// letterhead lines from DrawBriefkopf. The JOURNAL_HEADER values are the height of a
        /// column-header row and the gap after its rule. DEFAULT_LINE_HEIGHT is the step for one
        /// 11-point table row.
        /// </summary>
        private const int ANSCHRIFT_HEIGHT = 70;
        private const int JAHRESABSCHLUSS_HEIGHT = 25;
        private const int GROUPHEADER_HEIGHT = 30;
        private const int DOKUEBERSCHRIFT_HEIGHT = 40;
        private const int JOURNAL_HEADER_HEIGHT = 14;
        private const int JOURNAL_HEADER_LINE_HEIGHT = 2;
        private const int DEFAULT_LINE_HEIGHT = 13;
        private const int DEFAULT_LINE_LINE_HEIGHT = 2;
        private const int JOURNAL_HEAD = 126;

        private const int JOURNAL_HEAD_ABSCHLUSS = 151;

        private List<Dokument> lstDokumenteAppend = new List<Dokument>();

        /// <summary>
        /// The result of one list build. Both constructors store MorePages as the opposite of their
        /// flag: passing true means the last page is done, and MorePages becomes false.
        /// </summary>
        public class CreateListeResult
        {
            public CreateListeResult(Boolean bNoMorePages)
            {
                MorePages = !bNoMorePages;
            }
            public CreateListeResult(Boolean bNoMorePages, List<TDrawingVisual> lstVisuals, List<TDrawingContext> lstDCs, string sEinschraenkung, bool bPreview, List<XPSResult> lstResult = null)
            {
                MorePages = !bNoMorePages;
                this.lstVisuals = lstVisuals;
                this.lstDCs = lstDCs;
                this.sEinschraenkung = sEinschraenkung;
                this.bPreview = bPreview;
                this.lstResult = lstResult;
            }
            public List<TDrawingVisual> lstVisuals { get; set; }
            public List<TDrawingContext> lstDCs { get; set; }
            public List<XPSResult> lstResult { get; set; }
            public string sEinschraenkung { get; set; }
            public Boolean bPreview { get; set; }
            public Boolean MorePages { get; set; }
        }

        /// <summary>
        /// One serialized XPS part: the raw package bytes, its page count, and the IstDemo flag
        /// that MergePages passes on to MergeXPS for that part.
        /// </summary>
        public class XPSResult
        {
            public int Pages { get; set; }
            public byte[] ResultBytes { get; set; }
            public bool IstDemo { get; set; }
        }
        public class DokumentRef
        {
            public DokumentDBInfo DokDBInfo { get; set; }
            public int DokumentDatenId { get; set; }
        }
        /// <summary>
        /// A set of XPS parts that are merged together. MergePages walks the groups in list order
        /// and raises StatusAdd once after each group. The constructor starts every group with an
        /// empty list.
        /// </summary>
        public class PrintGroup
        {
            public PrintGroup(Boolean JE)
            {
                lstXPSRes = new List<XPSResult>();
            }
            public List<XPSResult> lstXPSRes { get; set; }
        }

        // Globale Variablen
        public Dictionary<int, string> _sortierungen;
        /// <summary>
        /// When set, GetDocumentBytes returns these bytes instead of the contents of the current
        /// stream.
        /// </summary>
        private byte[] _DocumentBytesOverride;

        private Dispatcher _disp;
        /// <summary>
        /// The pack URI under which the current package is registered in PackageStore, and the URI
        /// GetXpsDocument opens the document with. It stays empty until the first package is built.
        /// </summary>
        private string _docPath;
        /// <summary>
        /// DocumentEvent delivers each finished document together with the list kind, the preview
        /// flag and the printed object. StatusChanged reports progress text and a percentage.
        /// StatusInit and StatusAdd frame a merge: one StatusInit carrying the group count, then
        /// one StatusAdd per merged group.
        /// </summary>
        public delegate void CreatedDocumentEvent(object o, BLL.Events.ListenEventArgs le);
        public event CreatedDocumentEvent DocumentEvent;
        public event EventHandler<BLL.Events.StatusChangedEventArgs> StatusChanged;
        public event EventHandler<BLL.Events.StatusChangedEventArgs> StatusAdd;
        public event EventHandler<BLL.Events.StatusChangedEventArgs> StatusInit;
        /// <summary>
        /// The progress step, in percent of input rows. Each Visuals method derives
        /// NotificationIntervall = Rows * PercentNotify / 100 and raises StatusChanged when
        /// RowCounter is a multiple of it. With the default of 1, 250 rows give 2.5;
        /// Convert.ToInt32 rounds half to even, giving 2, so an event fires every second row. With
        /// 40 rows the result 0.4 rounds to 0 and is then raised to 1.
        /// </summary>
        public double PercentNotify { get; set; }

        public List<AIT2CouponingData.TCollectionViewGroup> PositionsGruppen { get; set; }


        /// <summary>
        /// Konstruktor
        /// </summary>
        public ListenBO(Dispatcher disp)
        {
            // Business-Objects erstellen
            BusinessObjectFactory.CreateJournalBO();

            // The default order is capture order. PercentNotify 1 gives a progress event roughly
            // every percent of rows, as traced at the property.
            Sortierung = SORTIERUNG_ERFASSUNGSREIHENFOLGE;
            _docPath = "";

            this.PercentNotify = 1;
            _disp = disp;
        }

        public void InitConsts()
        {

        }

        public string DocPath
        {
            get { return _docPath; }
        }
        /// <summary>
        /// Rebuilds the dictionary on every read and stores it in _sortierungen. Each caller
        /// therefore gets a new instance, and any changes made to an earlier instance are
        /// discarded.
        /// </summary>
        public Dictionary<int, string> Sortierungen
        {
            get
            {
                _sortierungen = new Dictionary<int, string>();
                _sortierungen.Add(SORTIERUNG_ERFASSUNGSREIHENFOLGE, "Erfassungsreihenfolge");
                _sortierungen.Add(SORTIERUNG_DATUM, "Datum");
                _sortierungen.Add(SORTIERUNG_BELEG, "Beleg");
                return _sortierungen;
            }
        }

        /// <summary>
        /// Loads all Coupon rows, then refreshes them with RefreshMode.StoreWins. Values the
        /// context already tracks are overwritten with the database values, so the list reflects
        /// the store rather than earlier in-memory edits.
        /// </summary>
        public List<Coupon> CouponListe
        {
            get
            {
                List<Coupon> lstCoupons = DT.ASEntities.Coupon.ToList();
                DT.ASEntities.Refresh(RefreshMode.StoreWins, lstCoupons);
                return lstCoupons;
            }
        }

        /// <summary>
        /// Collapses runs of spaces into one. Replace does not rescan its own output, so four
        /// spaces shrink to two and the loop runs once more: "A    B" becomes "A  B", then "A B".
        /// </summary>
        private void PrepareDokUeberschrift(ref string dokUeberschrift)
        {
            while (dokUeberschrift.Contains("  "))
                dokUeberschrift = dokUeberschrift.Replace("  ", " ");
        }

        /// <summary>
        /// Prints error descriptions in red, one wrapped paragraph per entry, and passes the pages
        /// to CreatePackage without taking the DT.ASEntities lock. A page with the bold title
        /// starts before the first description and whenever PosY + 14 exceeds 980. With an empty
        /// list no page is opened, so CreatePackage receives empty lists and VisualsToXPS sets
        /// PageCount to 0.
        /// </summary>
        public void CreateFehlerbericht(List<string> lstBeschreibung)
        {
            TDrawingVisual visual = null;
            TDrawingContext cx = null;
            List<TDrawingVisual> tempVisuals = new List<TDrawingVisual>();
            List<TDrawingContext> tempDCs = new List<TDrawingContext>();
            int PosY = 0;

            for (int i = 0; i < lstBeschreibung.Count; i++)
            {
                string strBeschreibung = lstBeschreibung[i];
                // cx is null only before the first description, so this same test also opens the
                // first page.
                if (PosY + JOURNAL_HEADER_HEIGHT > ListenBO.MAX_HEIGHT || cx == null)
                {
                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                    PosY = OFFSET_Y;
                    FormattedText ftTitel = BOs.R.GetText("Fehler bei der Exportprüfung", true, false, 14, Brushes.Black);
                    cx.DrawText(ftTitel, new Point(ListenBO.OFFSET_X, PosY));
                    // Text starts 15 units below the measured title height, so a larger title font
                    // still leaves the same gap.
                    PosY = PosY + (int)ftTitel.Height + 15;
                }

                FormattedText ftText = BOs.R.GetText(strBeschreibung, false, false, 12, Brushes.Red);
                ftText.MaxTextWidth = ListenBO.MAX_WIDTH;
                cx.DrawText(ftText, new Point(ListenBO.OFFSET_X, PosY));
                // Advancing by the measured height lets a description that wraps onto several
                // lines push the next one down; the 4 adds spacing between entries.
                PosY = PosY + (int)ftText.Height + 4;
            }

            CreatePackage(tempVisuals, tempDCs, "", false);
        }

        public bool NoTestversionWasserzeichen { get; set; }

        public string BelegnummernText { get; set; }

        public bool AutoCreate { get; set; }

        public bool IsNotCreating { get; set; }


        /// <summary>
        /// Holds the lock on DT.ASEntities for the whole build, so a second build using the same
        /// object waits until this one finishes. An empty Anforderungen selection produces one page
        /// that carries only the watermark message. A null list throws at Any().
        /// </summary>
        public void CreateAuswertungsProtokoll()
        {
            lock (DT.ASEntities)
            {
                string Wasserzeichen = "";
                if (!this.Anforderungen.Any())
                    Wasserzeichen = "Es sind keine Gutschriftsanforderungen ausgewählt.";

                CreateAuswertungsProtokollVisuals(this.Anforderungen, Wasserzeichen);
            }
        }


        /// <summary>
        /// Opens a fresh page for each coupon entry of each request, ordered by coupon name, and
        /// prints every PositionDebug text line in the color given by its Flag. Lines wrap at 680
        /// units. When the next line would come within 15 units of 980, a continuation page repeats
        /// the headings. All pages fall into group B, and the whole selection becomes one package,
        /// with the last request passed on as the printed object.
        /// </summary>
        void CreateAuswertungsProtokollVisuals(List<Beleg> lstAnforderungen, string Wasserzeichen)
        {
            Pen pLineRow = new Pen(Brushes.Black, 0.5);
            Pen pLineTable = new Pen(Brushes.Black, 1.0);

            int iPageCounter = 1;
            int PosY = 0;
            int RowCounter = 0;
            int Rows = lstAnforderungen.Count;
            int NotificationIntervall = 0;

            // See PercentNotify for the arithmetic. The floor of 1 keeps the modulo test further
            // down from dividing by zero when there are few rows.
            NotificationIntervall = Convert.ToInt32((Rows * this.PercentNotify) / 100);
            if (NotificationIntervall == 0)
                NotificationIntervall = 1;

            // Da div. Exceptions, daher ohne lock auf verwendete Storage Listen arbeiten.
            List<TDrawingVisual> tempVisuals = null;
            List<TDrawingContext> tempDCs = null;
            tempVisuals = new List<TDrawingVisual>();
            tempDCs = new List<TDrawingContext>();
            TDrawingVisual visual = null;
            TDrawingContext cx = null;

            foreach (var e in lstAnforderungen)
            {
                // Only CouponEintrag positions are printed. Sorting by Bezeichnung, not by
                // position number, decides the page order within a request.
                e.Position.Where(p => p.PositionTyp == Position.PositionsTyp_CouponEintrag).OrderBy(p => p.Bezeichnung).ToList().ForEach(n =>
                {
                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                    // Every page gets PageNum 1, and only the non-null value matters. With
                    // PageNumFrom left null, CreatePackage numbers these pages with its own
                    // running counter.
                    tempDCs.Last().PageNum = iPageCounter;

                    // The heading methods reset PosY to the title position (70) and return 136.
                    // The line header then adds 16, so the first text line starts at 152 whatever
                    // PosY was before.
                    PosY = DrawUeberschriften_Auswertungsprotokoll(e, n, pLineTable, PosY, cx, e.Datum, tempDCs.Count == 1);
                    PosY = DrawLineHeader_Auswertungsprotokoll(e, pLineTable, PosY, cx);

                    n.PositionDebug.EnsureLoad();
                    n.PositionDebug.ToList().ForEach(m =>
                    {
                        // TextInfo may hold several CRLF-separated lines. Each one is measured and
                        // drawn separately, so a page break can fall between them.
                        string[] arrTextInfos = m.TextInfo.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                        foreach (var strTextInfo in arrTextInfos)
                        {
                            FormattedText ftDBL = BOs.R.GetText(strTextInfo, false, false, 12);
                            ftDBL.MaxTextWidth = 680;

                            // FARBE_POSITION and FARBE_FINALERPOSDELETED print gray, FARBE_WEISS
                            // black and FARBE_ROT red. Any other flag, or no flag at all, keeps
                            // the brush GetText assigned.
                            if (m.Flag.HasValue)
                            {
                                if (m.Flag.Value == Position.FARBE_POSITION)
                                {
                                    ftDBL.SetForegroundBrush(Brushes.Gray);
                                }
                                else if (m.Flag.Value == Position.FARBE_FINALERPOSDELETED)
                                {
                                    ftDBL.SetForegroundBrush(Brushes.Gray);
                                }
                                else if (m.Flag.Value == Position.FARBE_WEISS)
                                {
                                    ftDBL.SetForegroundBrush(Brushes.Black);
                                }
                                else if (m.Flag.Value == Position.FARBE_ROT)
                                {
                                    ftDBL.SetForegroundBrush(Brushes.Red);
                                }
                            }

                            if (PosY + ftDBL.Height + 15 >= ListenBO.MAX_HEIGHT || cx == null)
                            {
                                CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                                PosY = DrawUeberschriften_Auswertungsprotokoll(e, n, pLineTable, PosY, cx, e.Datum, false);
                                PosY = DrawLineHeader_Auswertungsprotokoll(e, pLineTable, PosY, cx);
                                PosY = PosY + 19;
                            }



                            cx.DrawText(ftDBL, new Point(ListenBO.OFFSET_X, PosY));
                            PosY += (int)Math.Ceiling(ftDBL.Height);
                        }

                    });
                    // A gap of 2 plus one line height follows each coupon's block. The next coupon
                    // still opens its own page.
                    PosY = PosY + 2;
                    PosY = PosY + ListenBO.DEFAULT_LINE_HEIGHT;
                });


                RowCounter++;

                // RowCounter counts requests, not coupons or lines, so the progress percentage
                // advances once per request.
                if (RowCounter % NotificationIntervall == 0)
                {
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Auswertungsprotokoll, Seite " + iPageCounter.ToString(), ((double)RowCounter / (double)Rows) * 100, AktuelleListe));
                    }
                }


                // Draws the watermark on a page that is nearly full, and once more after the loop.
                // The text is only non-empty when the selection is empty, and then this loop body
                // never runs, so the visible mark comes from the call after the loop.
                if (PosY + 15 >= ListenBO.MAX_HEIGHT || cx == null)
                {
                    DrawWasserzeichen(Wasserzeichen, cx);
                } // Last Page


                // Pages without a group join group B, so CreatePackage counts all of them together
                // for "Seite n von m".
                foreach (var t in tempDCs)
                    if (string.IsNullOrEmpty(t.Group)) t.Group = "B";
            }
            // With no coupon entries at all, no page exists yet. One blank page is created so the
            // watermark and footer have somewhere to go and the document is not empty.
            if (cx == null)
            {
                if (StatusChanged != null)
                {
                    StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Auswertungsprotokoll, Seite 1/1", 100, AktuelleListe));
                }

                CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
            }

            DrawWasserzeichen(Wasserzeichen, cx);

            // The last request is handed to DocumentEvent listeners as the printed object.
            // LastOrDefault gives null for an empty selection.
            CreatePackage(tempVisuals, tempDCs, "", false, null, lstAnforderungen.LastOrDefault());


            tempDCs.Clear();
            tempVisuals.Clear();

            if (StatusChanged != null)
            {
                StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Auswertungsprotokoll", 100, AktuelleListe));
            }

            // Records the sort stamp, so CurrentFilterIsSame stays true until Sortierung changes.
            SaveFilter();
        }
        /// <summary>
        /// Draws two column captions and a full-width rule, and returns PosY + 14 + 2 as the y for
        /// the first text line.
        /// </summary>
        private int DrawLineHeader_Auswertungsprotokoll(Beleg e, Pen pLine1, int iPosY, TDrawingContext cx)
        {
            double iOffsetX = ListenBO.OFFSET_X;
            cx.DrawText(BOs.R.GetText("Vorgangnr.", false, false, 11), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + 85;
            cx.DrawText(BOs.R.GetText("Text", false, RECHTSBUENDIG, 11), new Point(iOffsetX, iPosY - 1));

            iPosY = iPosY + JOURNAL_HEADER_HEIGHT;
            cx.DrawLine(pLine1, new Point(OFFSET_X, iPosY), new Point(MAX_WIDTH, iPosY));
            iPosY = iPosY + JOURNAL_HEADER_LINE_HEIGHT;
            return iPosY;
        }

        private int DrawUeberschriften_Auswertungsprotokoll(Beleg e, Position p, Pen pLine1, int iPosY, TDrawingContext cx, DateTime dtBeleg, bool bFirstPage)
        {
            iPosY = 0;
            iPosY = DrawBriefkopf(iPosY, cx, dtBeleg, false);
            iPosY = ListenBO.ANSCHRIFT_HEIGHT;

            double iOffsetX = ListenBO.OFFSET_X;
            Brush b = new SolidColorBrush(Color.FromRgb(90, 90, 90));
            cx.DrawText(BOs.R.GetText("Auswertungsprotokoll zur Gutschriftsanforderung Nr. " + e.BelegNummerWithFlag , true, false, 20, b), new Point(iOffsetX, iPosY));

            iPosY = iPosY + 40;

            FormattedText ftDBBezeichnung = BOs.R.GetText(p.Coupon.Bezeichnung + " (PZN " + p.Coupon.PZN  + ")", true, false, 13);
            ftDBBezeichnung.MaxTextWidth = 680;
            ftDBBezeichnung.MaxTextHeight = 20;
            ftDBBezeichnung.Trimming = TextTrimming.CharacterEllipsis;
            cx.DrawText(ftDBBezeichnung, new Point(iOffsetX, iPosY - 1));
            iPosY = iPosY + 26;

            return iPosY;
        }

        public List<Beleg> Anforderungen { get; set; }

        public Boolean Einzelnachweis_Einzeln { get; set; }

        /// <summary>
        /// Builds the detail proof for every request in Anforderungen under the DT.ASEntities lock.
        /// The base watermark is empty; the cancellation note is added per request by
        /// DrawWasserzeichenEnw when a page is closed.
        /// </summary>
        public void CreateEinzelnachweise()
        {
            lock (DT.ASEntities)
            {
                string Wasserzeichen = "";
                CreateEinzelnachweiseVisuals(this.Anforderungen, Wasserzeichen);
            }
        }
        /// <summary>
        /// For each request, and each of its coupon entries in position order, collects the
        /// relevant single positions. Consecutive positions with the same receipt comparison number
        /// form one receipt block. Each block is drawn with its coupon, product, add-on and bonus
        /// rows, followed by the coupon sum and any red entries that were not considered. Every
        /// coupon opens a new page numbered by iPageCounter. Packaging happens per request when
        /// Einzelnachweis_Einzeln is set, and otherwise once at the last request.
        /// </summary>
        private void CreateEinzelnachweiseVisuals(List<Beleg> lstGSAnforderungen, string Wasserzeichen)
        {
            Pen pLineRow = new Pen(Brushes.Black, 0.5);
            Pen pLineTable = new Pen(Brushes.Black, 1.0);

            int? iPageCounter = 1;
            int PosY = 0;
            int RowCounter = 0;
            int Rows = lstGSAnforderungen.Count;
            int NotificationIntervall = 0;

            NotificationIntervall = Convert.ToInt32((Rows * this.PercentNotify) / 100);
            if (NotificationIntervall == 0)
                NotificationIntervall = 1;

            // Da div. Exceptions, daher ohne lock auf verwendete Storage Listen arbeiten.
            List<TDrawingVisual> tempVisuals = null;
            List<TDrawingContext> tempDCs = null;
            tempVisuals = new List<TDrawingVisual>();
            tempDCs = new List<TDrawingContext>();

            TDrawingVisual visual = null;
            TDrawingContext cx = null;
            var zwVerrechnungswertSumme = (decimal)0.00;
            var zwCouponwertSumme = (decimal)0.00;
            // Tracks the request whose page is still open. The watermark that closes that page,
            // including any cancelled note, then belongs to that request and not to the one
            // starting the next page.
            Beleg prevGsAnf = lstGSAnforderungen.FirstOrDefault();
            foreach (var gsAnforderung in lstGSAnforderungen)
            {
                foreach (var couponPosition in gsAnforderung.Position.Where(p => p.PositionTyp == Position.PositionsTyp_CouponEintrag).OrderBy(p => p.PositionsNummer).ToList())
                {
                    var couponwert = (decimal)0.00;
                    var couponVerrechnungswert = (decimal)0.00;

                    List<Position> lstPositionen;
                    List<EinzelPosition> lstEinzelpositionen;
                    PreparePositionenForNichtberuecksichtigt(gsAnforderung, couponPosition, out lstPositionen, out lstEinzelpositionen);

                    // A coupon is skipped only when it has neither relevant single positions nor
                    // any red debug entry. A coupon that has only red entries still gets a page,
                    // holding just the list of coupons not considered.
                    bool bDebugRot = lstPositionen.Any(n => n.PositionDebug.Any(m => m.Flag == Position.FARBE_ROT));
                    if (!lstEinzelpositionen.Any() && !bDebugRot)
                        continue;

                    // Before the coupon's page opens, the page that is still open receives its
                    // watermark, including the cancelled note when its request is cancelled.
                    if (cx != null)
                        DrawWasserzeichenEnw(Wasserzeichen, cx, prevGsAnf);

                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                    // Post-increment: the new page takes the current number and the counter moves
                    // on, so the pages of one package read 1, 2, 3 and so on.
                    tempDCs.Last().PageNum = iPageCounter++;
                    PosY = DrawUeberschriften_Einzelnachweise(gsAnforderung, couponPosition, pLineTable, PosY, cx, false);
                    PosY = DrawLineHeader_Einzelnachweise(gsAnforderung, pLineTable, PosY, cx);

                    DrawWasserzeichen(Wasserzeichen, cx);

                    // State of the receipt being collected, shared with the local function below:
                    // the comparison number of the current receipt and its rows sorted by kind.
                    // All of it stays null until the first single position is seen.
                    string strBelegNummer_Cmp = null;
                    Dictionary<EinzelPosition, CouponInhalt> produkte = null;
                    List<EinzelPosition> lstEinzelPositionen = null;
                    List<EinzelPosition> lstBeigaben = null;
                    List<EinzelPosition> lstBoni = null;
                    // Draws the finished receipt, after a page break when it no longer fits.
                    void DrawBelegMitSeitenumbruch()
                    {
                        // Estimates the receipt's height before drawing it. Both lists are created
                        // together with produkte, so each adds one line whenever this runs. With 3
                        // product rows, iZeilen = 2 + 3 + 1 + 1 = 7, and 7 * 13 + 15 = 106, so the
                        // receipt moves to a new page once PosY >= 874. DrawBeleg_Einzelnachweis
                        // adds to couponwert and couponVerrechnungswert through ref.
                        int iZeilen = (2 + produkte.Count + (lstBeigaben != null ? 1 : 0) + (lstBoni != null ? 1 : 0));

                        // bei Bedarf Seitenumbruch.
                        if (PosY + ListenBO.DEFAULT_LINE_HEIGHT * iZeilen + 15 >= ListenBO.MAX_HEIGHT || cx == null)
                        {
                            if (cx != null)
                                DrawWasserzeichenEnw(Wasserzeichen, cx, gsAnforderung);
                            CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                            tempDCs.Last().PageNum = iPageCounter++;
                            PosY = DrawUeberschriften_Einzelnachweise(gsAnforderung, couponPosition, pLineTable, PosY, cx, false);
                            PosY = DrawLineHeader_Einzelnachweise(gsAnforderung, pLineTable, PosY, cx);

                            DrawWasserzeichen(Wasserzeichen, cx);
                        }

                        PosY = DrawBeleg_Einzelnachweis(couponPosition, produkte, lstEinzelPositionen, lstBeigaben, lstBoni, pLineRow, PosY, cx, ref couponwert, ref couponVerrechnungswert);
                    }
                    // Rows arrive sorted by date and then by receipt and position order keys (see
                    // PreparePositionenForNichtberuecksichtigt). A change of Wawi_BelegNummer_Cmp
                    // draws the previous receipt and starts new lists, so correct grouping depends
                    // on that order.
                    foreach (var e in lstEinzelpositionen)
                    {
                        if (strBelegNummer_Cmp != e.Wawi_BelegNummer_Cmp)
                        {
                            if (strBelegNummer_Cmp != null)
                                DrawBelegMitSeitenumbruch();

                            strBelegNummer_Cmp = e.Wawi_BelegNummer_Cmp;
                            produkte = new Dictionary<EinzelPosition, CouponInhalt>();
                            lstBoni = new List<EinzelPosition>();
                            lstBeigaben = new List<EinzelPosition>();
                            lstEinzelPositionen = new List<EinzelPosition>();
                        }

                        // The coupon contents are loaded before any product row is matched against
                        // them by PZN below.
                        couponPosition.Coupon.CouponInhalt.EnsureLoad();
                        var PZNPadded = Coupon.PadPZN((e.PZN_char ?? "" + e.PZN_int.ToString()));
                        // Each row lands in exactly one list, tested in the order product, add-on,
                        // bonus, coupon. A product row with no CouponInhalt whose PZN matches is
                        // dropped. A row with all four counts at zero is not drawn.
                        if (e.ProduktCount != 0)
                        {
                            var couponInhalt = couponPosition.Coupon.CouponInhalt.Where(ci => Coupon.ComparePZN(ci.PZN, PZNPadded)).FirstOrDefault();
                            if (couponInhalt != null)
                                produkte.Add(e, couponInhalt);
                        }
                        else if (e.BeigabeCount != 0)
                        {
                            lstBeigaben.Add(e);
                        }
                        else if (e.BonusCount != 0)
                        {
                            lstBoni.Add(e);
                        }
                        else if (e.CouponCount != 0)
                        {
                            lstEinzelPositionen.Add(e);
                        }
                    }
                    // The last receipt is not followed by a change of number, so it is drawn here.
                    // A coupon with only red entries skips this, leaving produkte null.
                    if (lstEinzelpositionen.Any())
                        DrawBelegMitSeitenumbruch();
                    // couponwert and couponVerrechnungswert were filled through ref by the receipt
                    // drawing. Only the settlement value is printed as the coupon sum, 2 units
                    // below the last rule.
                    zwCouponwertSumme = zwCouponwertSumme + couponwert;
                    zwVerrechnungswertSumme = zwVerrechnungswertSumme + couponVerrechnungswert;
                    PosY = PosY + 2;
                    cx.DrawText(BOs.R.GetText("Summe Coupon", true, false, 11), new Point(ListenBO.OFFSET_X, PosY - 1));
                    cx.DrawText(BOs.R.GetText(couponVerrechnungswert.ToString("€ 0.00"), true, RECHTSBUENDIG, 11), new Point(ListenBO.MAX_WIDTH, PosY - 1));
                    PosY = PosY + ListenBO.DEFAULT_LINE_HEIGHT;

                    // The red entries for this coupon follow the sum. In the detail-proof list
                    // kind they get a caption, and they may continue onto pages numbered through
                    // the shared iPageCounter.
                    NichtberuecksichtigteCouponsausgeben(pLineTable, ref iPageCounter, ref PosY, tempVisuals, tempDCs, ref visual, ref cx, Wasserzeichen, gsAnforderung, lstPositionen);
                }

                RowCounter++;
                if (RowCounter % NotificationIntervall == 0)
                {
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Einzelnachweis, Seite " + iPageCounter.ToString(), ((double)RowCounter / (double)Rows) * 100, AktuelleListe));
                    }
                }

                foreach (var t in tempDCs)
                    if (string.IsNullOrEmpty(t.Group)) t.Group = "B";


                prevGsAnf = gsAnforderung;

                // With Einzelnachweis_Einzeln set, each request becomes its own package and its
                // own DocumentEvent. Otherwise the pages accumulate and are packaged once the last
                // request in the list is reached.
                if (this.Einzelnachweis_Einzeln || lstGSAnforderungen.Last() == gsAnforderung)
                {
                    if (cx != null)
                        DrawWasserzeichenEnw(Wasserzeichen, cx, gsAnforderung);

                    // Example: pages numbered 1 to 3 all receive PageNumFrom 3, so the footer
                    // reads "Seite 2 von 3". Resetting cx, visual and iPageCounter afterwards
                    // starts the next package at page 1 on a fresh visual.
                    tempDCs.ForEach(n => n.PageNumFrom = tempDCs.Max(m => m.PageNum));
                    CreatePackage(tempVisuals, tempDCs, "", false, null, gsAnforderung);
                    cx = null;
                    visual = null;
                    tempDCs.Clear();
                    tempVisuals.Clear();
                    iPageCounter = 1;
                }
            }
            if (cx == null)
            {
                if (StatusChanged != null)
                {
                    StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Einzelnachweis, Seite 1/1", 100, AktuelleListe));
                }

                CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                DrawWasserzeichen(Wasserzeichen, cx);
            }
            if (StatusChanged != null)
            {
                StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Einzelnachweis", 100, AktuelleListe));
            }

            SaveFilter();
        }

        /// <summary>
        /// lstPositionen keeps only couponPosition itself, with its debug entries loaded for
        /// ExistsRote and the red list. lstEinzelpositionen comes from EinzelPositionenRelevant,
        /// sorted by date, then by the two receipt order keys and the two position order keys. That
        /// is the order the receipt grouping relies on.
        /// </summary>
        private static void PreparePositionenForNichtberuecksichtigt(Beleg gsAnforderung, Position couponPosition, out List<Position> lstPositionen, out List<EinzelPosition> lstEinzelpositionen)
        {
            lstPositionen = gsAnforderung.Position.Where(p => p == couponPosition).OrderBy(p => p.PositionsNummer).ToList();
            foreach (var p in lstPositionen)
                p.PositionDebug.EnsureLoad();

            couponPosition.EinzelPosition.EnsureLoad();
            lstEinzelpositionen = couponPosition.EinzelPositionenRelevant.ToList();
            lstEinzelpositionen = lstEinzelpositionen.OrderBy(e => e.Datum)
                .ThenBy(p => p.Wawi_BelegNummer_ORDER_1)
                .ThenBy(p => p.Wawi_BelegNummer_ORDER_2)
                .ThenBy(p => p.Wawi_PositionsNummer_ORDER_1)
                .ThenBy(p => p.Wawi_PositionsNummer_ORDER_2).ToList();
        }


        // Alle Positionen mit Marker ROT werden ausgegeben.
        internal void NichtberuecksichtigteCouponsausgeben(Pen pLine1, ref int? iPageCounter, ref int iPosY, List<TDrawingVisual> tempVisuals, List<TDrawingContext> tempDCs, ref TDrawingVisual visual, ref TDrawingContext cx, string Wasserzeichen, Beleg gsAnforderung, List<Position> lstPositionen)
        {
            // Nothing is drawn unless some debug entry is red. A red entry is preceded by the
            // lines of the latest FARBE_MELDUNGTEXT entry with the same Vorgang. Example: with
            // entries [message V1, red V1, red V2], red V1 prints the message lines and then its
            // own. Red V2 prints only its own lines, because the remembered message belongs to V1.
            if (ExistsRote(lstPositionen))
            {
                // Only the detail proof gets the caption here; CreateAnforderungVisuals prints its
                // own section title and coupon line before calling in.
                if (this.AktuelleListe == ListenArt.EinzelnachweisDruck)
                {
                    iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
                    iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
                    cx.DrawText(BOs.R.GetText("Nicht berücksichtigte Coupons:", true, false, 11), new Point(ListenBO.OFFSET_X, iPosY - 1));
                    iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
                }
                foreach (var p in lstPositionen)
                {
                    var lstpd = p.PositionDebug.ToList();
                    PositionDebug pd_rot = null;
                    foreach (var ppd in lstpd)
                    {
                        if (ppd.Flag == Position.FARBE_MELDUNGTEXT)
                            pd_rot = ppd;

                        if (ppd.Flag == Position.FARBE_ROT)
                        {
                            var lstStrText = new List<string>();

                            // The message lines come first, so the explanation stands above the
                            // red text it belongs to.
                            if (pd_rot != null && pd_rot.Vorgang == ppd.Vorgang)
                                lstStrText.AddRange(pd_rot.TextInfo.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList());

                            lstStrText.AddRange(ppd.TextInfo.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList());

                            foreach (var strText in lstStrText)
                            {
                                FormattedText ftDBL = BOs.R.GetText(strText, false, false, 12, Brushes.Red);
                                // Wraps at 680, which is MAX_WIDTH less the 40 where the text
                                // starts.
                                ftDBL.MaxTextWidth = ListenBO.MAX_WIDTH - 40;

                                if (iPosY + ftDBL.Height + 15 >= ListenBO.MAX_HEIGHT || cx == null)
                                {
                                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                                    // iPageCounter is null when CreateAnforderungVisuals calls in.
                                    // PageNum then stays unset, and CreatePackage numbers those
                                    // pages with its running counter.
                                    if (iPageCounter.HasValue)
                                        tempDCs.Last().PageNum = iPageCounter++;

                                    // The continuation page repeats the headings of the list being
                                    // built. The detail proof also repeats its column header,
                                    // while the request shows its short page header. After either
                                    // one, 19 units of space come before the text.
                                    if (this.AktuelleListe == ListenArt.EinzelnachweisDruck)
                                    {
                                        iPosY = DrawUeberschriften_Einzelnachweise(gsAnforderung, p, pLine1, iPosY, cx, false);
                                        iPosY = DrawLineHeader_Einzelnachweise(gsAnforderung, pLine1, iPosY, cx);
                                    }
                                    else if (this.AktuelleListe == ListenArt.GutschriftsanforderungDruck)
                                    {
                                        iPosY = DrawUeberschriften_Anforderung(pLine1, iPosY, cx, gsAnforderung.Abwickler, gsAnforderung.Datum, false);
                                    }
                                    DrawWasserzeichen(Wasserzeichen, cx);
                                    iPosY = iPosY + 19;
                                }

                                cx.DrawText(ftDBL, new Point(ListenBO.OFFSET_X, iPosY));
                                iPosY += (int)Math.Ceiling(ftDBL.Height);
                            }

                            // One blank line height after each red entry.
                            iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
                        }
                    }

                    iPosY = iPosY + 2;
                    iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
                }



            }
        }

        /// <summary>
        /// True if any debug entry of any listed position carries FARBE_ROT. An empty list gives
        /// false.
        /// </summary>
        static bool ExistsRote(List<Position> lstPositionen)
        {
            return lstPositionen.Any(n => n.PositionDebug.Any(m => m.Flag == Position.FARBE_ROT));
        }

        /// <summary>
        /// Example: base text X on a cancelled request gives X, CRLF, then the cancelled note,
        /// which DrawWasserzeichen shows as two centered lines. Empty text on a request that is not
        /// cancelled draws nothing.
        /// </summary>
        private static void DrawWasserzeichenEnw(string Wasserzeichen, TDrawingContext cx, Beleg gsAnforderung)
        {
            // A cancelled request adds the cancelled note. It is placed on its own line when
            // another watermark text is present.
            var wz = Wasserzeichen;
            if (gsAnforderung.Storniert)
            {
                if (string.IsNullOrWhiteSpace(wz))
                    wz = STORNIERT;
                else
                    wz += "\r\n" + STORNIERT;
            }

            DrawWasserzeichen(wz, cx);
        }

        /// <summary>
        /// Draws the captions at the same x positions the rows use. The value caption is anchored
        /// at MAX_WIDTH, which equals 40 + ENW_X_VerrechnungsWert. Returns PosY + 16 for the first
        /// row.
        /// </summary>
        private int DrawLineHeader_Einzelnachweise(Beleg e, Pen pLine1, int iPosY, TDrawingContext cx)
        {
            double iOffsetX = ListenBO.OFFSET_X;
            cx.DrawText(BOs.R.GetText("Datum", false, false, 11), new Point(iOffsetX, iPosY - 1));
            cx.DrawText(BOs.R.GetText("Uhrzeit", false, RECHTSBUENDIG, 11), new Point(iOffsetX + ENW_X_Uhrzeit, iPosY - 1));
            cx.DrawText(BOs.R.GetText("Belegnr.", false, false, 11), new Point(iOffsetX + ENW_X_BelegNr, iPosY - 1));
            cx.DrawText(BOs.R.GetText("PZN", false, false, 11), new Point(iOffsetX + ENW_X_PZN_C, iPosY - 1));
            cx.DrawText(BOs.R.GetText("Bezeichnung", false, false, 11), new Point(iOffsetX + ENW_X_Bezeichnung_C, iPosY - 1));
            cx.DrawText(BOs.R.GetText("MwSt.", false, RECHTSBUENDIG, 11), new Point(iOffsetX + ENW_X_MWST, iPosY - 1));
            cx.DrawText(BOs.R.GetText("Menge", false, RECHTSBUENDIG, 11), new Point(iOffsetX + ENW_X_Abgabemenge, iPosY - 1));
            cx.DrawText(BOs.R.GetText("Verr.-Preis", false, RECHTSBUENDIG, 11), new Point(iOffsetX + ENW_X_VerrechnungsPreis, iPosY - 1));
            cx.DrawText(BOs.R.GetText("Verr.-Wert", false, RECHTSBUENDIG, 11), new Point(ListenBO.MAX_WIDTH, iPosY - 1));

            iPosY = iPosY + JOURNAL_HEADER_HEIGHT;
            cx.DrawLine(pLine1, new Point(OFFSET_X, iPosY), new Point(MAX_WIDTH, iPosY));
            iPosY = iPosY + JOURNAL_HEADER_LINE_HEIGHT;
            return iPosY;
        }

        /// <summary>
        /// bDummy is passed as DrawBriefkopf's first-page flag, so with false the letterhead leaves
        /// out Betriebsnummer and date. Returns 70 + 40 + 26 = 136.
        /// </summary>
        private int DrawUeberschriften_Einzelnachweise(Beleg e, Position p, Pen pLine1, int iPosY, TDrawingContext cx, bool bDummy)
        {
            iPosY = 0;
            iPosY = DrawBriefkopf(iPosY, cx, null, bDummy);
            iPosY = ListenBO.ANSCHRIFT_HEIGHT;

            double iOffsetX = ListenBO.OFFSET_X;
            Brush b = new SolidColorBrush(Color.FromRgb(90, 90, 90));
            cx.DrawText(BOs.R.GetText("Einzelnachweis zur Gutschriftsanforderung Nr. " + e.BelegNummerWithFlag, true, false, 20, b), new Point(iOffsetX, iPosY));

            iPosY = iPosY + 40;

            iPosY = DrawCouponBezeichnung(p, iPosY, cx, true);
            return iPosY;
        }

        private static int DrawCouponBezeichnung(Position p, int iPosY, TDrawingContext cx, bool bBoldAndBig)
        {
            FormattedText ftDBBezeichnung = null;

            if (bBoldAndBig)
                ftDBBezeichnung = BOs.R.GetText(p.Coupon.Bezeichnung + " (PZN " + p.Coupon.PZN + ")", true, false, 13);
            else
            {
                ftDBBezeichnung = BOs.R.GetText(p.Coupon.Bezeichnung + " (PZN " + p.Coupon.PZN + ")", false, false, 12);
                ftDBBezeichnung.SetTextDecorations(TextDecorations.Underline);
            }

            ftDBBezeichnung.MaxTextWidth = 680;
            ftDBBezeichnung.MaxTextHeight = 20;
            ftDBBezeichnung.Trimming = TextTrimming.CharacterEllipsis;
            cx.DrawText(ftDBBezeichnung, new Point(ListenBO.OFFSET_X, iPosY - 1));
            iPosY = iPosY + 26;
            return iPosY;
        }

        /// <summary>
        /// Draws one receipt. Date, time and receipt number appear once, above the first coupon
        /// row; a receipt without coupon rows gets no date line. Coupon, product, add-on and bonus
        /// rows follow at 13 units each, then a closing rule. Example: a coupon worth 1.50 with
        /// Menge 2 prints 1.50 and 3.00; 1.50 goes into couponPositionswert and 3.00 into
        /// couponVerrechnungswert. Product rows pass zeros, so their value cells stay blank.
        /// </summary>
        private int DrawBeleg_Einzelnachweis(Position c, Dictionary<EinzelPosition, CouponInhalt> produkte, List<EinzelPosition> lstEinzelPositionen, List<EinzelPosition> lstBeigaben, List<EinzelPosition> lstBoni, Pen pLine, int iPosY, TDrawingContext cx, ref decimal couponPositionswert, ref decimal couponVerrechnungswert)
        {
            var no = 0;
            foreach (var e in lstEinzelPositionen)
            {
                var PZNPadded = Coupon.PadPZN(e.PZN_Cmp);
                var couponwert = c.Coupon.GetCouponWert();
                var verrechnungswert = e.Menge * c.Coupon.GetCouponWert();

                if (no == 0)
                {
                    cx.DrawText(BOs.R.GetText(e.Datum.ToString("dd.MM.yyyy"), false, false, 11), new Point(ListenBO.OFFSET_X, iPosY - 1));
                    cx.DrawText(BOs.R.GetText(e.Datum.ToString("HH:mm"), false, RECHTSBUENDIG, 11), new Point(ListenBO.OFFSET_X + ListenBO.ENW_X_Uhrzeit, iPosY - 1));
                    cx.DrawText(BOs.R.GetText(e.Wawi_BelegNummerPrintable_char, false, false, 11), new Point(ListenBO.OFFSET_X + ListenBO.ENW_X_BelegNr, iPosY - 1));

                    iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
                }

                DrawENWLine("  Coupon", iPosY, cx, e, PZNPadded, GetFormattedText_ENWBezeichnung(c.Bezeichnung), couponwert, verrechnungswert);
                iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;


                couponPositionswert = couponPositionswert + couponwert;
                couponVerrechnungswert = couponVerrechnungswert + verrechnungswert;
                no++;
            }

            // Product rows only document which products were bought; they add nothing to either
            // sum.
            foreach (KeyValuePair<EinzelPosition, CouponInhalt> obj in produkte)
            {
                var e = obj.Key;
                var p = obj.Value;
                var PZNPadded = Coupon.PadPZN(e.PZN_Cmp);
                DrawENWLine("  Produkt", iPosY, cx, e, PZNPadded, GetFormattedText_ENWBezeichnung(p.Bezeichnung), 0, 0);
                iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
            }

            // Add-on and bonus values count toward couponVerrechnungswert only, never toward
            // couponPositionswert.
            foreach (var e in lstBeigaben)
            {
                var PZNPadded = Coupon.PadPZN(e.PZN_Cmp);
                var couponwert = c.Coupon.GetBeigabeWert();
                var verrechnungswert = (c.Coupon.GetBeigabeWert() * e.Menge);
                DrawENWLine("  Beigabe", iPosY, cx, e, PZNPadded, GetFormattedText_ENWBezeichnung(c.Coupon.BeigabeBezeichnung), couponwert, verrechnungswert);
                iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
                couponVerrechnungswert = couponVerrechnungswert + verrechnungswert;
            }

            foreach (var e in lstBoni)
            {
                var PZNPadded = Coupon.PadPZN(e.PZN_Cmp);
                var couponwert = c.Coupon.GetBonusWert();
                var verrechnungswert = (c.Coupon.GetBonusWert() * e.Menge);
                DrawENWLine("  Bonus", iPosY, cx, e, PZNPadded, GetFormattedText_ENWBezeichnung(c.Coupon.BonusBezeichnung), couponwert, verrechnungswert);
                iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
                couponVerrechnungswert = couponVerrechnungswert + verrechnungswert;
            }

            // The rule under each receipt separates it from the next, and 2 units keep the next
            // text off the line.
            cx.DrawLine(pLine, new Point(OFFSET_X, iPosY), new Point(MAX_WIDTH, iPosY));
            iPosY = iPosY + JOURNAL_HEADER_LINE_HEIGHT;
            return iPosY;
        }

        private static FormattedText GetFormattedText_ENWBezeichnung(string strText)
        {
            FormattedText ftBezeichnung = BOs.R.GetText(strText, false, false, 11);
            ftBezeichnung.MaxTextWidth = 250;
            ftBezeichnung.MaxTextHeight = 20;
            ftBezeichnung.Trimming = TextTrimming.CharacterEllipsis;
            return ftBezeichnung;
        }
        /// <summary>
        /// The kind label goes in the receipt-number column, indented by two spaces, so it reads as
        /// belonging to the receipt above.
        /// </summary>
        private static void DrawENWLine(string What, int iPosY, TDrawingContext cx, EinzelPosition ep, string PZNPadded, FormattedText ftBezeichnung, decimal VerrechungsPreis, decimal VerrechnungsWert)
        {
            cx.DrawText(BOs.R.GetText(What, false, false, 11), new Point(ListenBO.OFFSET_X + ListenBO.ENW_X_BelegNr, iPosY - 1));
            cx.DrawText(BOs.R.GetText(PZNPadded, false, false, 11), new Point(ListenBO.OFFSET_X + ListenBO.ENW_X_PZN, iPosY - 1));
            cx.DrawText(ftBezeichnung, new Point(ListenBO.OFFSET_X + ListenBO.ENW_X_Bezeichnung, iPosY - 1));
            // The tax rate comes from PositionSub when present, otherwise from Position.
            cx.DrawText(BOs.R.GetText((ep.PositionSub ?? ep.Position).MwSt.ToString("0") + "%", false, true, 11), new Point(ListenBO.OFFSET_X + ListenBO.ENW_X_MWST, iPosY - 1));
            cx.DrawText(BOs.R.GetText(ep.Menge.ToString("0"), false, true, 11), new Point(ListenBO.OFFSET_X + ListenBO.ENW_X_Abgabemenge, iPosY - 1));
            // Zero prints as an empty string, which is how product rows end up with blank value
            // cells.
            cx.DrawText(BOs.R.GetText(VerrechungsPreis != 0 ? VerrechungsPreis.ToString("€ 0.00") : "", false, true, 11), new Point(ListenBO.OFFSET_X + ListenBO.ENW_X_VerrechnungsPreis, iPosY - 1));
            cx.DrawText(BOs.R.GetText(VerrechnungsWert != 0 ? VerrechnungsWert.ToString("€ 0.00") : "", false, true, 11), new Point(ListenBO.OFFSET_X + ListenBO.ENW_X_VerrechnungsWert, iPosY - 1));
        }


        public Beleg Anforderung { get; set; }

        public bool Anforderung_Einzeln { get; set; }

        /// <summary>
        /// Builds the credit request document for Anforderung under the lock. A cancelled request
        /// carries the STORNIERT watermark on its pages.
        /// </summary>
        public void CreateAnforderung()
        {
            lock (DT.ASEntities)
            {
                string Wasserzeichen = "";
                if (this.Anforderung.Storniert)
                    Wasserzeichen = STORNIERT;

                CreateAnforderungVisuals(this.Anforderung, Wasserzeichen);
            }
        }


        /// <summary>
        /// Lays out one request in four sections of a single package. First come positions with a
        /// quantity and their total, then null reports (quantity zero) without values. Next are
        /// coupons with red debug text that were not considered, and last a capture area with a
        /// barcode per coupon and the final totals. Breaks inside the tables go through
        /// DrawPosition with subtotal and carry-over. Between sections, CheckNeedPageBreak demands
        /// a fixed amount of free space.
        /// </summary>
        private void CreateAnforderungVisuals(Beleg anforderung, string Wasserzeichen)
        {
            Pen pLineRow = new Pen(Brushes.Black, 0.5);
            Pen pLineTable = new Pen(Brushes.Black, 1.0);

            int PosY = 0;
            int RowCounter = 0;
            // Rows counts all positions, so progress covers both tables together.
            int Rows = anforderung.Position.Count;
            int NotificationIntervall = 0;

            NotificationIntervall = Convert.ToInt32((Rows * this.PercentNotify) / 100);
            if (NotificationIntervall == 0)
                NotificationIntervall = 1;

            // Da div. Exceptions, daher ohne lock auf verwendete Storage Listen arbeiten.
            List<TDrawingVisual> tempVisuals = null;
            List<TDrawingContext> tempDCs = null;
            tempVisuals = new List<TDrawingVisual>();
            tempDCs = new List<TDrawingContext>();

            TDrawingVisual visual = null;
            TDrawingContext cx = null;

            CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);

            // The first page carries the address block, and PosY ends at 436, below the title and
            // action name.
            PosY = DrawUeberschriften_Anforderung(pLineTable, PosY, cx, anforderung.Abwickler, anforderung.Datum, true);
            DrawWasserzeichen(Wasserzeichen, cx);

            // -1 means no coupon has been drawn yet, so the first row gets its date range and no
            // closing rule above it. It is reset before the null-report table.
            var prevCouponNr = -1;
            var zwVerrechnungswertSumme = 0.0M;

            // Positions are split by whether Menge is zero. Each list is ordered by position
            // number, which also groups rows of the same coupon when their numbers are
            // consecutive.
            List<Position> lstPositionenMitMenge = anforderung.Position.Where(n => n.Menge != 0).OrderBy(p => p.PositionsNummer).ToList();
            List<Position> lstNULLmeldungen = anforderung.Position.Where(n => n.Menge == 0).OrderBy(p => p.PositionsNummer).ToList();

            if (lstPositionenMitMenge.Count > 0)
            {
                // Starts the table on a new page unless more than 150 units remain below PosY. No
                // line header is drawn during that break because the header follows right after.
                CheckNeedPageBreak(ref PosY, 150, anforderung, pLineTable, Wasserzeichen, tempVisuals, tempDCs, ref visual, ref cx, false, false);
                PosY = DrawLineHeader_Anforderung(false, false, pLineTable, PosY, cx);
                zwVerrechnungswertSumme = 0.0M;
                foreach (Position e in lstPositionenMitMenge)
                    DrawPosition(false, anforderung, Wasserzeichen, pLineRow, pLineTable, ref PosY, Rows, ref RowCounter, NotificationIntervall, tempVisuals, tempDCs, ref visual, ref cx, ref prevCouponNr, ref zwVerrechnungswertSumme, e);

                cx.DrawLine(pLineRow, new Point(OFFSET_X, PosY), new Point(MAX_WIDTH, PosY));
                // Four gaps of 2 after the closing rule, before the total.
                PosY = PosY + 2 + 2 + 2 + 2;
                // Net and quantity sums are passed as null, so only the total line prints here.
                // The full footer with both sums comes after the capture area.
                PosY = DrawFooter_GesamtSummeAnforderung(anforderung.Summe, null, null, pLineTable, PosY, cx);
            }

            prevCouponNr = -1;
            if (lstNULLmeldungen.Count > 0)
            {
                // bNullMeldung true: a break here shows no carry-over, since null reports carry no
                // values.
                CheckNeedPageBreak(ref PosY, 150, anforderung, pLineTable, Wasserzeichen, tempVisuals, tempDCs, ref visual, ref cx, false, true);
                PosY = DrawLineHeader_Anforderung(true, true, pLineTable, PosY, cx);
                zwVerrechnungswertSumme = 0.0M;
                foreach (Position e in lstNULLmeldungen)
                    DrawPosition(true, anforderung, Wasserzeichen, pLineRow, pLineTable, ref PosY, Rows, ref RowCounter, NotificationIntervall, tempVisuals, tempDCs, ref visual, ref cx, ref prevCouponNr, ref zwVerrechnungswertSumme, e);

                cx.DrawLine(pLineRow, new Point(OFFSET_X, PosY), new Point(MAX_WIDTH, PosY));
                PosY = PosY + 2;
                // For null reports the footer only adds 2 and prints no subtotal.
                PosY = DrawFooter_Anforderung(true, ref zwVerrechnungswertSumme, pLineTable, PosY, cx);
            }


            if (cx == null)
            {
                if (StatusChanged != null)
                {
                    StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Gutschriftsanforderung, Seite 1/1", 100, AktuelleListe));
                }

                CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                PosY = DrawUeberschriften_Anforderung(pLineTable, PosY, cx, anforderung.Abwickler, anforderung.Datum, true);
                DrawWasserzeichen(Wasserzeichen, cx);
            }



            // first ensures the section title is printed once, above the first coupon that has red
            // entries.
            var first = true;
            foreach (var couponPosition in anforderung.Position.Where(p => p.PositionTyp == Position.PositionsTyp_CouponEintrag).OrderBy(p => p.PositionsNummer).ToList())
            {
                List<Position> lstPositionen;
                List<EinzelPosition> lstEinzelpositionen;
                PreparePositionenForNichtberuecksichtigt(anforderung, couponPosition, out lstPositionen, out lstEinzelpositionen);

                if (ExistsRote(lstPositionen))
                {
                    CheckNeedPageBreak(ref PosY, 150, anforderung, pLineTable, Wasserzeichen, tempVisuals, tempDCs, ref visual, ref cx, false, null);
                    if (first)
                    {
                        // 39 units of space before the section title, then three blank line
                        // heights before the first coupon line.
                        PosY = PosY + 39;
                        cx.DrawText(BOs.R.GetText("Nicht berücksichtigte Coupons", true, false, 14), new Point(OFFSET_X, PosY - 1));
                        PosY = PosY + ListenBO.DEFAULT_LINE_HEIGHT;
                        PosY = PosY + ListenBO.DEFAULT_LINE_HEIGHT;
                        PosY = PosY + ListenBO.DEFAULT_LINE_HEIGHT;
                        first = false;
                    }
                    PosY = DrawCouponBezeichnung(couponPosition, PosY, cx, false);
                    // Null keeps these pages out of the PageNum numbering; CreatePackage counts
                    // them with its running counter.
                    int? iPageCounter = null;
                    NichtberuecksichtigteCouponsausgeben(pLineTable, ref iPageCounter, ref PosY, tempVisuals, tempDCs, ref visual, ref cx, Wasserzeichen, anforderung, lstPositionen);
                }
            }


            // Registration runs on every call, before the writer is created and used.
            Vintasoft.Barcode.BarcodeGlobalSettings.RegisterBarcodeWriter(MiniCrypt.DecodeString(AIT2CouponingData.Fixwerte.Barcode_str1), MiniCrypt.DecodeString(AIT2CouponingData.Fixwerte.Barcode_str2), MiniCrypt.DecodeString(AIT2CouponingData.Fixwerte.Barcode_str3));

            Vintasoft.Barcode.BarcodeWriter cBarcodeWriter = new Vintasoft.Barcode.BarcodeWriter();
            // DataMatrix, with the value text visible. Each bitmap is drawn below at a quarter of
            // its pixel size.
            cBarcodeWriter.Settings.Barcode = Vintasoft.Barcode.BarcodeType.DataMatrix;
            cBarcodeWriter.Settings.OptionalCheckSum = true;
            cBarcodeWriter.Settings.ValueVisible = true;
            cBarcodeWriter.Settings.MinWidth = 8;
            cBarcodeWriter.Settings.Height = 200;
            System.Drawing.Bitmap bmp = null;

            int zaehler = 0;

            int barcodeHoehe = 0;
            PosY = PosY + 2;
            PosY = PosY + 2;
            PosY = PosY + 2;
            // Reserves 200 units for the section title and the first barcode row.
            CheckNeedPageBreak(ref PosY, 200, anforderung, pLineTable, Wasserzeichen, tempVisuals, tempDCs, ref visual, ref cx, false, null);
            PosY = DrawUeberschrift_Erfassungsbereich(PosY, cx);
            double y = 0;

            // Positions are walked in position-number order, so an add-on or bonus line comes
            // right after the coupon line it belongs to.
            foreach (var position in lstPositionenMitMenge.OrderBy(p => p.PositionsNummer))
            {
                if (position.PositionTyp == Position.PositionsTyp_CouponEintrag)
                {
                    position.Coupon.CouponCode.EnsureLoad();
                    if (position.Menge != 0)
                    {
                        CheckNeedPageBreak(ref PosY, 75, anforderung, pLineTable, Wasserzeichen, tempVisuals, tempDCs, ref visual, ref cx, false, null);
                        // Prefers a DataMatrix code, then the longest one. A coupon without any
                        // code gets no barcode and keeps barcodeHoehe from the previous coupon for
                        // centering its text.
                        var couponCode = position.Coupon.CouponCode.OrderByDescending(n => n.CodeTyp == DALFixwerte.CODETYP_DATAMATRIX).ThenByDescending(n => (n.Code ?? "").Length).ToList().FirstOrDefault();
                        if (couponCode != null)
                        {
                            cBarcodeWriter.Settings.Value = couponCode.Code;
                            bmp = cBarcodeWriter.GetBarcodeAsBitmap();

                            // Alternates barcodes between x 500 and x 575, so neighbouring rows
                            // are staggered.
                            if (zaehler++ % 2 == 0)
                            {
                                cx.c.DrawImage(LoadBitmap(bmp), new Rect(500, PosY, bmp.Width / 4, bmp.Height / 4));
                            }
                            else
                            {
                                cx.c.DrawImage(LoadBitmap(bmp), new Rect(575, PosY, bmp.Width / 4, bmp.Height / 4));
                            }
                            barcodeHoehe = (bmp.Height / 4);
                        }


                        FormattedText ftDBBezeichnung = null;
                        FormattedText ftDBMenge = null;

                        ftDBBezeichnung = BOs.R.GetText(position.Coupon.Bezeichnung, false, false, 12);
                        ftDBMenge = BOs.R.GetText(ListenBOHelper.ToStringTrim(position.Menge), false, true, 12);

                        if (position.Menge < 0)
                            ftDBMenge.SetForegroundBrush(Brushes.Red);
                        // Centers the text on the barcode. A bitmap 200 pixels high is drawn 50
                        // high; with text 16 high, y = (50 - 16) / 2 = 17.
                        y = ((double)barcodeHoehe - ftDBMenge.Height) / 2;

                        cx.DrawText(ftDBBezeichnung, new Point(OFFSET_X, PosY + y));
                        cx.DrawText(ftDBMenge, new Point(MAX_WIDTH, PosY + y));
                        // Each coupon row takes 75 units, matching the space reserved by
                        // CheckNeedPageBreak.
                        PosY = PosY + 75;
                    }

                }
                else if (position.PositionTyp == Position.PositionsTyp_CouponBeigabe || position.PositionTyp == Position.PositionsTyp_CouponBonus)
                {
                    PosY = PosY - 75; // hier die Barcode-Höhe abziehen.
                    // Example: after a coupon row at 300, PosY is 375. The add-on line goes to 375
                    // - 75 + 20 = 320, plus the coupon's centering offset y, and PosY returns to
                    // 395. The next coupon therefore starts 20 units lower than it would have.
                    PosY = PosY + 20;



                    FormattedText ftDBBezeichnung = null;
                    FormattedText ftDBMenge = null;

                    if (position.PositionTyp == Position.PositionsTyp_CouponBeigabe)
                        ftDBBezeichnung = BOs.R.GetText("Beigabe:" + position.Bezeichnung, false, false, 12);
                    else if (position.PositionTyp == Position.PositionsTyp_CouponBonus)
                        ftDBBezeichnung = BOs.R.GetText("Bonus:" + position.Bezeichnung, false, false, 12);

                    ftDBMenge = BOs.R.GetText(ListenBOHelper.ToStringTrim(position.Menge), false, true, 12);


                    ftDBBezeichnung.SetFontStyle(FontStyles.Italic);
                    ftDBMenge.SetFontStyle(FontStyles.Italic);

                    // Indented 25 and pulled 30 in from the right edge, and in italics, to set it
                    // apart as part of the coupon above.
                    cx.DrawText(ftDBBezeichnung, new Point(OFFSET_X + 25, PosY + y));
                    cx.DrawText(ftDBMenge, new Point(MAX_WIDTH - 30, PosY + y));
                    PosY = PosY + 75;
                }
            }

            // Gesamtsumme


            PosY = PosY + 2;
            PosY = PosY + 2;
            // Reserves 75 units for the final totals.
            CheckNeedPageBreak(ref PosY, 75, anforderung, pLineTable, Wasserzeichen, tempVisuals, tempDCs, ref visual, ref cx, false, null);
            // Net and quantity sums come from the request itself.
            PosY = DrawFooter_GesamtSummeAnforderung(anforderung.Summe, anforderung.GetNettoSumme(), anforderung.GetMengenSumme(), pLineTable, PosY, cx);


            DrawWasserzeichen(Wasserzeichen, cx);

            if (StatusChanged != null)
            {
                StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Gutschriftsanforderung", 100, AktuelleListe));
            }

            foreach (var t in tempDCs)
                if (string.IsNullOrEmpty(t.Group)) t.Group = "B";
            CreatePackage(tempVisuals, tempDCs, "", false);

            SaveFilter();
        }

        /// <summary>
        /// Breaks only when the space needed strictly exceeds what is left. PosY 830 with 150 gives
        /// 980, which is not more than 980, so there is no break; at PosY 831 there is. Returns
        /// whether a new page was started, and PosY then points below the new headings.
        /// </summary>
        private bool CheckNeedPageBreak(ref int iPosY, int SpaceNeeded, Beleg anforderung, Pen pLine1, string Wasserzeichen, List<TDrawingVisual> tempVisuals, List<TDrawingContext> tempDCs, ref TDrawingVisual visual, ref TDrawingContext cx, bool bLineHeaders, bool? bNullMeldung, decimal? dZwischensumme = null)
        {
            if (iPosY + SpaceNeeded > ListenBO.MAX_HEIGHT)
            {
                PageBreak(anforderung, pLine1, ref iPosY, Wasserzeichen, tempVisuals, tempDCs, ref visual, ref cx, dZwischensumme, bLineHeaders, bNullMeldung);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Draws one position row, 15 units tall. If PosY + 73 reaches 980 (PosY &gt;= 907), it
        /// first closes the open coupon block with a rule, prints the subtotal on the current page,
        /// and opens a page with carry-over and column header. The running sum is updated only
        /// after that, so the carry-over excludes the row being drawn. Example: rows worth 10 and 5
        /// before the break give subtotal and Übertrag 15; this row then adds its own value.
        /// </summary>
        private void DrawPosition(bool bNullpositionen, Beleg anforderung, string Wasserzeichen, Pen pLine, Pen pLine1, ref int iPosY, int Rows, ref int RowCounter, int NotificationIntervall, List<TDrawingVisual> tempVisuals, List<TDrawingContext> tempDCs, ref TDrawingVisual visual, ref TDrawingContext cx, ref int iCurrCouponNr, ref decimal dWertSummeInitator, Position e)
        {
            var bLineHeaderControl = false;
            if (iPosY + 15 + 58 >= ListenBO.MAX_HEIGHT)
            {
                if (iCurrCouponNr != -1)
                {
                    // Zeile für den letzten Block
                    cx.DrawLine(pLine, new Point(OFFSET_X, iPosY), new Point(MAX_WIDTH, iPosY));
                    iPosY = iPosY + 2;
                    // Records that the rule was already drawn before the break, so the coupon
                    // change below does not draw a second rule at the top of the new page.
                    bLineHeaderControl = true;
                }

                // Ausgabe des Footers incl Zwischensumme
                DrawFooter_Anforderung(bNullpositionen, ref dWertSummeInitator, pLine1, iPosY, cx);

                // Aktuelles Dokument voll
                PageBreak(anforderung, pLine1, ref iPosY, Wasserzeichen, tempVisuals, tempDCs, ref visual, ref cx, dWertSummeInitator, true, bNullpositionen);
            }

            double iOffsetX = ListenBO.OFFSET_X;
            // Only the first row of each coupon shows the date range. A change of CouponNr also
            // draws a rule that closes the previous coupon's rows.
            if (iCurrCouponNr != e.Coupon.CouponNr)
            {
                if (iCurrCouponNr != -1)
                {
                    // Zeile für den letzten Block
                    if (!bLineHeaderControl)
                    {
                        cx.DrawLine(pLine, new Point(OFFSET_X, iPosY), new Point(MAX_WIDTH, iPosY));
                        iPosY = iPosY + 2;
                    }
                    bLineHeaderControl = false;
                }

                cx.DrawText(BOs.R.GetText(e.DatumVon.ToString("dd.MM.yyyy") + " - " + e.DatumBis.ToString("dd.MM.yyyy"), false, false, 11), new Point(iOffsetX, iPosY - 1));
            }

            iCurrCouponNr = e.Coupon.CouponNr;
            // The sum is passed by ref and carries through both the subtotal and the carry-over of
            // later breaks.
            dWertSummeInitator = dWertSummeInitator + e.Verrechnungswert;

            // JournalNummer is anchored at 205, type at 210, PZN at 260 and the name at 310. The
            // value columns follow at 565, 610, 665 and 720, matching the header.
            iOffsetX = ListenBO.OFFSET_X;
            iOffsetX = iOffsetX + OFFSET_X_ZEITRAUM;
            iOffsetX = iOffsetX + 35;
            cx.DrawText(BOs.R.GetText(e.JournalNummer.ToString(), false, RECHTSBUENDIG, 11), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + 5;
            cx.DrawText(BOs.R.GetText(e.PositionTypUI, false, false, 11), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + 50;
            cx.DrawText(BOs.R.GetText(e.PZN, false, false, 11), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + OFFSET_X_BEZEICHNUNG;

            FormattedText ftDBL = BOs.R.GetText(e.Bezeichnung, false, false, 11);
            // Null reports have no value columns, so the name may use 410 units, up to x 720.
            // Otherwise 215 units end it at 525, before the MwSt column at 565.
            if (bNullpositionen)
                ftDBL.MaxTextWidth = 410;
            else
                ftDBL.MaxTextWidth = 215;

            ftDBL.MaxTextHeight = 20;
            ftDBL.Trimming = TextTrimming.CharacterEllipsis;
            cx.DrawText(ftDBL, new Point(iOffsetX, iPosY - 1));

            if (!bNullpositionen)
            {
                iOffsetX = iOffsetX + OFFSET_X_MWST;
                cx.DrawText(BOs.R.GetText(e.MwSt.ToString("0") + "%", false, true, 11), new Point(iOffsetX, iPosY - 1));
                iOffsetX = iOffsetX + OFFSET_X_MENGE;
                cx.DrawText(BOs.R.GetText(e.Menge.ToString("0"), false, true, 11), new Point(iOffsetX, iPosY - 1));
                iOffsetX = iOffsetX + OFFSET_X_VPREIS;

                cx.DrawText(BOs.R.GetText(e.Verrechnungspreis.ToString(EURO_FORMAT), false, true, 11), new Point(iOffsetX, iPosY - 1));
                iOffsetX = iOffsetX + OFFSET_X_VWERT;
                cx.DrawText(BOs.R.GetText(e.Verrechnungswert.ToString(EURO_FORMAT), false, true, 11), new Point(iOffsetX, iPosY - 1));
            }
            iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
            iPosY = iPosY + 2;



            RowCounter++;

            if (RowCounter % NotificationIntervall == 0)
            {
                if (StatusChanged != null)
                {
                    // The page figure in the progress text is the number of visuals so far.
                    StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Gutschriftsanforderung, Seite " + tempVisuals.Count.ToString(), ((double)RowCounter / (double)Rows) * 100, AktuelleListe));
                }
            }

            // Also draws the watermark when the page is nearly full. PageBreak draws it again on
            // each new page.
            if (iPosY + 15 >= ListenBO.MAX_HEIGHT || cx == null)
            {
                DrawWasserzeichen(Wasserzeichen, cx);
            } // Last Page
        }

        /// <summary>
        /// Opens a follow-up page with the short header, ending at PosY 122. The Übertrag line
        /// appears only when bNullMeldung is exactly false and a subtotal is given, so null-report
        /// tables and calls passing null get none. bLineHeaders repeats the column header with
        /// value captions for the same table type.
        /// </summary>
        private void PageBreak(Beleg anforderung, Pen pLine1, ref int iPosY, string Wasserzeichen, List<TDrawingVisual> tempVisuals, List<TDrawingContext> tempDCs, ref TDrawingVisual visual, ref TDrawingContext cx, decimal? Zwischensumme, bool bLineHeaders, bool? bNullMeldung = null)
        {
            CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
            iPosY = DrawUeberschriften_Anforderung(pLine1, iPosY, cx, anforderung.Abwickler, anforderung.Datum, false);
            if (bNullMeldung == false && Zwischensumme != null)
            {
                cx.DrawText(BOs.R.GetText("Übertrag", false, false, 11), new Point(ListenBO.OFFSET_X, iPosY - 1));
                cx.DrawText(BOs.R.GetText(Zwischensumme.Value.ToString(EURO_FORMAT), false, true, 11), new Point(MAX_WIDTH, iPosY - 1));
                iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
            }
            if (bLineHeaders)
            {
                iPosY = DrawLineHeader_Anforderung(bNullMeldung, false, pLine1, iPosY, cx);
            }
            DrawWasserzeichen(Wasserzeichen, cx);
        }

        /// <summary>
        /// Converts the GDI+ bitmap through the handle from GetHbitmap, with no palette, the full
        /// source area and default size options, so WPF drawing can use it.
        /// </summary>
        private static BitmapSource LoadBitmap(System.Drawing.Bitmap source)
        {

            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                source.GetHbitmap(),
                IntPtr.Zero,
                Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

        }


        /// <summary>
        /// Adds 2, and for null reports stops there. Otherwise it prints the subtotal one line
        /// lower and returns PosY + 2 + 13 + 13.
        /// </summary>
        private int DrawFooter_Anforderung(bool bNullpositionen, ref decimal wertSummeInitator, Pen pLine1, int iPosY, TDrawingContext cx)
        {
            iPosY = iPosY + 2;
            if (bNullpositionen)
                return iPosY;

            iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
            double iOffsetX = ListenBO.OFFSET_X;
            cx.DrawText(BOs.R.GetText("Zwischensumme", false, false, 11), new Point(iOffsetX, iPosY - 1));
            cx.DrawText(BOs.R.GetText(wertSummeInitator.ToString(EURO_FORMAT), false, true, 11), new Point(MAX_WIDTH, iPosY - 1));
            iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;

            return iPosY;
        }

        /// <summary>
        /// Optional net and quantity lines take 20 units each. The bold total and three blank line
        /// heights follow, so the method returns PosY + 2 + 39, plus 20 per optional line shown.
        /// </summary>
        private int DrawFooter_GesamtSummeAnforderung(decimal wertSummeGSAnforderung, decimal? nettoSummeGSAnforderung, decimal? mengenSummeGSAnforderung, Pen pLine1, int iPosY, TDrawingContext cx)
        {
            if (nettoSummeGSAnforderung != null)
            {
                iPosY = iPosY + 2;
                cx.DrawText(BOs.R.GetText2("Nettosumme", 1, false, 12), new Point(ListenBO.OFFSET_X, iPosY - 1));
                cx.DrawText(BOs.R.GetText2(nettoSummeGSAnforderung.Value.ToString(EURO_FORMAT), 1, true, 12), new Point(MAX_WIDTH, iPosY - 1));
                iPosY = iPosY + 18;
            }

            if (mengenSummeGSAnforderung != null)
            {
                iPosY = iPosY + 2;
                cx.DrawText(BOs.R.GetText2("Mengensumme", 1, false, 12), new Point(ListenBO.OFFSET_X, iPosY - 1));
                cx.DrawText(BOs.R.GetText2(ListenBOHelper.ToStringTrim(mengenSummeGSAnforderung.Value), 1, true, 12), new Point(MAX_WIDTH, iPosY - 1));
                iPosY = iPosY + 18;
            }

            iPosY = iPosY + 2;
            cx.DrawText(BOs.R.GetText("Gesamtsumme der Gutschriftsanforderung", true, false, 14), new Point(ListenBO.OFFSET_X, iPosY - 1));
            cx.DrawText(BOs.R.GetText(wertSummeGSAnforderung.ToString(EURO_FORMAT), true, RECHTSBUENDIG, 14), new Point(MAX_WIDTH, iPosY - 1));
            iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
            iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
            iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
            return iPosY;
        }

        /// <summary>
        /// One line height, the section title, then 19 units before the first barcode row.
        /// </summary>
        private int DrawUeberschrift_Erfassungsbereich(int iPosY, TDrawingContext cx)
        {
            iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
            cx.DrawText(BOs.R.GetText("Beispielgroßhandel - Erfassungsbereich", true, false, 14), new Point(ListenBO.OFFSET_X, iPosY - 1));
            iPosY = iPosY + 19;
            return iPosY;
        }

        /// <summary>
        /// Value captions appear only when bNullmeldung is false; true or null leave them out. The
        /// optional Null-Meldungen title adds 26. The header itself adds 19 + 14 + 2 and ends with
        /// a full-width rule.
        /// </summary>
        private int DrawLineHeader_Anforderung(bool? bNullmeldung, bool bUeberschriftAndrucken, Pen pLine1, int iPosY, TDrawingContext cx)
        {
            if (bUeberschriftAndrucken)
            {
                if (bNullmeldung == true)
                {
                    iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
                    cx.DrawText(BOs.R.GetText("Null-Meldungen", true, false, 14), new Point(ListenBO.OFFSET_X, iPosY - 1));
                    iPosY = iPosY + ListenBO.DEFAULT_LINE_HEIGHT;
                }
            }

            iPosY = iPosY + 19;


            double iOffsetX = ListenBO.OFFSET_X;
            cx.DrawText(BOs.R.GetText("Zeitraum", false, false, 11), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + OFFSET_X_ZEITRAUM;
            cx.DrawText(BOs.R.GetText("PosNr.".ToString(), false, false, 11), new Point(iOffsetX, iPosY - 1));

            iOffsetX = iOffsetX + OFFSET_X_POSNR;
            cx.DrawText(BOs.R.GetText("Typ", false, false, 11), new Point(iOffsetX, iPosY - 1));

            iOffsetX = iOffsetX + OFFSET_X_TYP;
            cx.DrawText(BOs.R.GetText("PZN", false, false, 11), new Point(iOffsetX, iPosY - 1));


            iOffsetX = iOffsetX + OFFSET_X_BEZEICHNUNG;
            cx.DrawText(BOs.R.GetText("Bezeichnung", false, false, 11), new Point(iOffsetX, iPosY - 1));

            // A strict test against false, so the null passed from section breaks also hides the
            // value captions.
            if (bNullmeldung == false)
            {
                iOffsetX = iOffsetX + OFFSET_X_MWST;
                cx.DrawText(BOs.R.GetText("MwSt", false, RECHTSBUENDIG, 11), new Point(iOffsetX, iPosY - 1));
                iOffsetX = iOffsetX + OFFSET_X_MENGE;
                cx.DrawText(BOs.R.GetText("Menge", false, RECHTSBUENDIG, 11), new Point(iOffsetX, iPosY - 1));
                iOffsetX = iOffsetX + OFFSET_X_VPREIS;
                cx.DrawText(BOs.R.GetText("V-Preis", false, RECHTSBUENDIG, 11), new Point(iOffsetX, iPosY - 1));
                iOffsetX = iOffsetX + OFFSET_X_VWERT;
                cx.DrawText(BOs.R.GetText("V-Wert", false, RECHTSBUENDIG, 11), new Point(iOffsetX, iPosY - 1));
            }
            iPosY = iPosY + JOURNAL_HEADER_HEIGHT;
            cx.DrawLine(pLine1, new Point(OFFSET_X, iPosY), new Point(MAX_WIDTH, iPosY));
            iPosY = iPosY + JOURNAL_HEADER_LINE_HEIGHT;
            return iPosY;
        }

        /// <summary>
        /// The title and action name are read from the Anforderung property, not from a parameter.
        /// On the first page: letterhead with Betriebsnummer and date, the Abwickler address from y
        /// 200, and the title at 384, returning 436. On follow-up pages the title sits at 70 and
        /// the method returns 122.
        /// </summary>
        private int DrawUeberschriften_Anforderung(Pen pLine1, int iPosY, TDrawingContext cx, Unternehmen abwickler, DateTime dtBeleg, bool bFirstPage)
        {
            iPosY = DrawBriefkopf(iPosY, cx, dtBeleg, bFirstPage);

            if (bFirstPage)
            {
                var x = ListenBO.OFFSET_X;
                iPosY = 200;
                cx.DrawText(BOs.R.GetText(abwickler.Bezeichnung, false, false, 14), new Point(x, iPosY));
                iPosY = iPosY + 17;
                cx.DrawText(BOs.R.GetText(abwickler.Strasse, false, false, 14), new Point(x, iPosY));
                iPosY = iPosY + 17;
                cx.DrawText(BOs.R.GetText(abwickler.PLZ + " " + abwickler.Ort, false, false, 14), new Point(x, iPosY));
                iPosY = iPosY + 17;
                cx.DrawText(BOs.R.GetText(abwickler.Land, false, false, 14), new Point(x, iPosY));

                iPosY = iPosY + 5;
                iPosY = iPosY + JOURNAL_HEADER_HEIGHT;
                iPosY = iPosY + JOURNAL_HEADER_HEIGHT;
                iPosY = iPosY + 100;
            }
            else
            {
                iPosY = ListenBO.ANSCHRIFT_HEIGHT;
            }

            Brush b = new SolidColorBrush(Color.FromRgb(90, 90, 90));
            cx.DrawText(BOs.R.GetText("Gutschriftsanforderung Nr. " + this.Anforderung.BelegNummerWithFlag, true, false, 20, b), new Point(ListenBO.OFFSET_X, iPosY));
            iPosY = iPosY + 24;

            cx.DrawText(BOs.R.GetText(this.Anforderung.Aktion.Bezeichnung, false, false, 14, b, true, false), new Point(ListenBO.OFFSET_X, iPosY));
            iPosY = iPosY + 28;

            return iPosY;
        }

        /// <summary>
        /// Always returns 0; callers set their own starting y. The two address lines are anchored
        /// at x 720, the second 19 units below the first. A first page adds Betriebsnummer at y 100
        /// and, when a date is given, the date at y 115.
        /// </summary>
        private static int DrawBriefkopf(int iPosY, TDrawingContext cx, DateTime? dtBeleg, Boolean bFirstPage)
        {
            iPosY = 0;
            cx.DrawText(BOs.R.GetText(AIT2CouponingData.Fixwerte.Anschrift_1, true, true, 16), new Point(720, iPosY));
            cx.DrawText(BOs.R.GetText(AIT2CouponingData.Fixwerte.Anschrift_2, false, true, 16), new Point(720, iPosY + 16 + 3));


            // Only first pages carry the business number and date. Follow-up pages rely on the
            // short form so their headings can start at ANSCHRIFT_HEIGHT.
            if (bFirstPage)
            {
                cx.DrawText(BOs.R.GetText2("Betriebsnummer", 1, false, 12), new Point(520, iPosY + 100));
                cx.DrawText(BOs.R.GetText(AIT2CouponingData.Fixwerte.BetriebsNummer, false, true, 14), new Point(720, iPosY + 100));

                if (dtBeleg != null)
                {
                    cx.DrawText(BOs.R.GetText2("Belegdatum", 1, false, 12), new Point(520, iPosY + 115));
                    cx.DrawText(BOs.R.GetText(((DateTime)dtBeleg).ToDateString(), false, true, 14), new Point(720, iPosY + 115));
                }


            }

            return iPosY;
        }
        public List<Coupon> CouponPositionen { get; set; }
        /// <summary>
        /// Builds the coupon data sheets for CouponPositionen under the lock. An empty selection
        /// yields one page with the watermark message.
        /// </summary>
        public void CreateCouponSelektiv()
        {
            lock (DT.ASEntities)
            {
                string Wasserzeichen = "";
                if (!this.CouponPositionen.Any())
                    Wasserzeichen = "Es sind keine Protokoll-Einträge ausgewählt.";

                CreateCouponVisuals(this.CouponPositionen, Wasserzeichen);
            }
        }

        /// <summary>
        /// Prints a data sheet per coupon. Each sheet has a header row with PZN, name and remark,
        /// labeled values, the product list, optional add-on and bonus articles, dates, flags and
        /// barcodes. The page-break test runs only at the start of a coupon and needs 34 units, so
        /// a coupon block is not split across pages.
        /// </summary>
        private void CreateCouponVisuals(List<Coupon> lstCoupons, string Wasserzeichen)
        {
            Pen pLineRow = new Pen(Brushes.Black, 0.50D);
            Pen pLineTable = new Pen(Brushes.Black, 1.00D);
            Pen pLineTable2 = new Pen(Brushes.Black, 0.75D);

            int PosY = 0;
            int RowCounter = 0;
            int Rows = lstCoupons.Count;
            int NotificationIntervall = 0;

            NotificationIntervall = Convert.ToInt32((Rows * this.PercentNotify) / 100);
            if (NotificationIntervall == 0)
                NotificationIntervall = 1;

            // Da div. Exceptions, daher ohne lock auf verwendete Storage Listen arbeiten.
            List<TDrawingVisual> tempVisuals = null;
            List<TDrawingContext> tempDCs = null;
            tempVisuals = new List<TDrawingVisual>();
            tempDCs = new List<TDrawingContext>();
            TDrawingVisual visual = null;
            TDrawingContext cx = null;

            // The step for one 12-point line. Table rows under the lists use DEFAULT_LINE_HEIGHT
            // instead.
            int zeilenhoehe_12 = 15;

            foreach (var e in lstCoupons)
            {
                // A new page starts when fewer than 34 units remain (PosY >= 946) or before the
                // first coupon.
                if (PosY + 15 + 19 >= ListenBO.MAX_HEIGHT || cx == null)
                {
                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                    // A single coupon puts its own name in the title; several coupons get
                    // "Ausgewählte Coupons".
                    PosY = DrawUeberschriften_Coupon(lstCoupons.Count == 1 ? lstCoupons.First() : null, pLineTable, PosY, cx, cx == null);
                }

                DrawLineHeader_Coupon(e, ref PosY, cx);

                double XOffsetPosition = 110;
                double XOffsetWerte = XOffsetPosition + 100;
                double XOffsetJaNein = XOffsetPosition + 180;

                cx.DrawText(BOs.R.GetText("Mindestabgabe:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText(e.Mindestabgabe.ToString(), false, false, 12), new Point(XOffsetWerte, PosY));
                PosY = PosY + zeilenhoehe_12;
                // Optional amounts print only when set. Each printed one takes a line, so the
                // block height varies per coupon.
                if (e.Preisreduktion != null)
                {
                    cx.DrawText(BOs.R.GetText("Preisreduktion:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                    cx.DrawText(BOs.R.GetText(((decimal)e.Preisreduktion).ToString("€ 0.00"), false, false, 12), new Point(XOffsetWerte, PosY));
                    PosY = PosY + zeilenhoehe_12;
                }
                if (e.CouponRefund != null)
                {
                    cx.DrawText(BOs.R.GetText("Coupon-Refund:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                    cx.DrawText(BOs.R.GetText(((decimal)e.CouponRefund).ToString("€ 0.00"), false, false, 12), new Point(XOffsetWerte, PosY));
                    PosY = PosY + zeilenhoehe_12;

                }
                cx.DrawText(BOs.R.GetText("Mehrwertsteuer:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText(e.MWSt.ToString("0.00") + " %", false, false, 12), new Point(XOffsetWerte, PosY));

                PosY = PosY + zeilenhoehe_12;
                PosY = PosY + 10;

                cx.DrawText(BOs.R.GetText("Produktliste:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText("PZN", false, false, 12), new Point(XOffsetWerte, PosY));
                cx.DrawText(BOs.R.GetText("Bezeichnung", false, false, 12), new Point(XOffsetWerte + 70, PosY));
                PosY = PosY + zeilenhoehe_12;
                cx.DrawLine(pLineTable2, new Point(XOffsetPosition, PosY), new Point(MAX_WIDTH, PosY));
                PosY = PosY + JOURNAL_HEADER_LINE_HEIGHT;
                // One row per product, with the PZN at x 210 and the name at x 280.
                foreach (var produkt in e.CouponInhalt)
                {
                    cx.DrawText(BOs.R.GetText(produkt.PZN, false, false, 12), new Point(XOffsetWerte, PosY));
                    cx.DrawText(BOs.R.GetText(produkt.Bezeichnung, false, false, 12), new Point(XOffsetWerte + 70, PosY));
                    PosY = PosY + DEFAULT_LINE_HEIGHT;
                }

                if (!string.IsNullOrWhiteSpace(e.BeigabePZN))
                {
                    PosY = PosY + 10;
                    cx.DrawText(BOs.R.GetText("Beigabeartikel:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                    cx.DrawText(BOs.R.GetText("PZN", false, false, 12), new Point(XOffsetWerte, PosY));
                    cx.DrawText(BOs.R.GetText("Bezeichnung", false, false, 12), new Point(XOffsetWerte + 70, PosY));
                    PosY = PosY + zeilenhoehe_12;
                    cx.DrawLine(pLineTable2, new Point(XOffsetPosition, PosY), new Point(MAX_WIDTH, PosY));
                    PosY = PosY + JOURNAL_HEADER_LINE_HEIGHT;
                    cx.DrawText(BOs.R.GetText(e.BeigabePZN, false, false, 12), new Point(XOffsetWerte, PosY));
                    cx.DrawText(BOs.R.GetText(e.BeigabeBezeichnung, false, false, 12), new Point(XOffsetWerte + 70, PosY));
                    PosY = PosY + DEFAULT_LINE_HEIGHT;

                    if (e.BeigabeWert != null || e.BeigabeRefund != null)
                        PosY = PosY + 10;

                    if (e.BeigabeWert != null)
                    {
                        cx.DrawText(BOs.R.GetText("Beigabewert:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                        cx.DrawText(BOs.R.GetText(((decimal)e.BeigabeWert).ToString("€ 0.00"), false, false, 12), new Point(XOffsetWerte, PosY));
                        PosY = PosY + zeilenhoehe_12;
                    }
                    if (e.BeigabeRefund != null)
                    {
                        cx.DrawText(BOs.R.GetText("Beigabe-Refund:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                        cx.DrawText(BOs.R.GetText(((decimal)e.BeigabeRefund).ToString("€ 0.00"), false, false, 12), new Point(XOffsetWerte, PosY));
                        PosY = PosY + zeilenhoehe_12;
                    }
                }

                if (!string.IsNullOrWhiteSpace(e.BonusPZN))
                {
                    PosY = PosY + 10;
                    cx.DrawText(BOs.R.GetText("Bonusartikel:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                    cx.DrawText(BOs.R.GetText("PZN", false, false, 12), new Point(XOffsetWerte, PosY));
                    cx.DrawText(BOs.R.GetText("Bezeichnung", false, false, 12), new Point(XOffsetWerte + 70, PosY));
                    PosY = PosY + zeilenhoehe_12;
                    cx.DrawLine(pLineTable2, new Point(XOffsetPosition, PosY), new Point(MAX_WIDTH, PosY));
                    PosY = PosY + JOURNAL_HEADER_LINE_HEIGHT;
                    cx.DrawText(BOs.R.GetText(e.BonusPZN, false, false, 12), new Point(XOffsetWerte, PosY));
                    cx.DrawText(BOs.R.GetText(e.BonusBezeichnung, false, false, 12), new Point(XOffsetWerte + 70, PosY));
                    PosY = PosY + DEFAULT_LINE_HEIGHT;

                    PosY = PosY + 10;
                    cx.DrawText(BOs.R.GetText("Bonuspreis:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                    // The bonus price is printed whenever a bonus PZN is present.
                    cx.DrawText(BOs.R.GetText(((decimal)e.BonusPreis).ToString("€ 0.00"), false, false, 12), new Point(XOffsetWerte, PosY));
                    PosY = PosY + zeilenhoehe_12;

                    if (e.BonusWert != null)
                    {
                        cx.DrawText(BOs.R.GetText("Bonuswert:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                        cx.DrawText(BOs.R.GetText(((decimal)e.BonusWert).ToString("€ 0.00"), false, false, 12), new Point(XOffsetWerte, PosY));
                        PosY = PosY + zeilenhoehe_12;
                    }
                    if (e.BonusRefund != null)
                    {
                        cx.DrawText(BOs.R.GetText("Bonus-Refund:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                        cx.DrawText(BOs.R.GetText(((decimal)e.BonusRefund).ToString("€ 0.00"), false, false, 12), new Point(XOffsetWerte, PosY));
                        PosY = PosY + zeilenhoehe_12;
                    }
                }

                PosY = PosY + 10;
                cx.DrawText(BOs.R.GetText("Initiator:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText(e.Initiator.Bezeichnung, false, false, 12), new Point(XOffsetWerte, PosY));
                PosY = PosY + zeilenhoehe_12;

                cx.DrawText(BOs.R.GetText("Abwickler:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText(e.Abwickler.Bezeichnung, false, false, 12), new Point(XOffsetWerte, PosY));
                PosY = PosY + zeilenhoehe_12;

                cx.DrawText(BOs.R.GetText("Valide ab:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText(e.Von.ToString("dd.MM.yyyy"), false, false, 12), new Point(XOffsetWerte, PosY));
                PosY = PosY + zeilenhoehe_12;

                cx.DrawText(BOs.R.GetText("Valide bis:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText(e.Bis.ToString("dd.MM.yyyy"), false, false, 12), new Point(XOffsetWerte, PosY));
                PosY = PosY + zeilenhoehe_12;

                if (e.BisKulanz != null)
                {
                    cx.DrawText(BOs.R.GetText("Kulanz bis:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                    cx.DrawText(BOs.R.GetText(((DateTime)e.BisKulanz).ToString("dd.MM.yyyy"), false, false, 12), new Point(XOffsetWerte, PosY));
                    PosY = PosY + zeilenhoehe_12;
                }

                cx.DrawText(BOs.R.GetText("Abrechnung bis:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText(e.BisAbrechnung.ToString("dd.MM.yyyy"), false, false, 12), new Point(XOffsetWerte, PosY));
                PosY = PosY + zeilenhoehe_12;

                cx.DrawText(BOs.R.GetText("Produktauslösung (Initiator):", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText(DatendienstManager.ToJaNein(e.Produktausloesung), false, false, 12), new Point(XOffsetJaNein, PosY));
                PosY = PosY + zeilenhoehe_12;

                cx.DrawText(BOs.R.GetText("Produktauslösung (Apotheke):", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText(DatendienstManager.ToJaNein(e.ProduktausloesungApo), false, false, 12), new Point(XOffsetJaNein, PosY));
                PosY = PosY + zeilenhoehe_12;
                PosY = PosY + 10;

                cx.DrawText(BOs.R.GetText("Strichcodes:", false, false, 12, Brushes.Black, true, false), new Point(XOffsetPosition, PosY));
                cx.DrawText(BOs.R.GetText("Code", false, false, 12), new Point(XOffsetWerte, PosY));
                cx.DrawText(BOs.R.GetText("Bemerkung", false, false, 12), new Point(XOffsetWerte + 270, PosY));
                PosY = PosY + zeilenhoehe_12;
                cx.DrawLine(pLineTable2, new Point(XOffsetPosition, PosY), new Point(MAX_WIDTH, PosY));
                PosY = PosY + JOURNAL_HEADER_LINE_HEIGHT;

                foreach (var strichcode in e.CouponCode)
                {
                    FormattedText ftDBCode = BOs.R.GetText(strichcode.Code, false, false, 12);
                    ftDBCode.MaxTextWidth = 270;

                    FormattedText ftDBBemerkung = BOs.R.GetText(strichcode.Bemerkung, false, false, 12);
                    // The remark starts at x 480 and wraps at 350 - 110 = 240 units, so it ends at
                    // MAX_WIDTH. The code column wraps at 270.
                    ftDBBemerkung.MaxTextWidth = (350 - XOffsetPosition);

                    cx.DrawText(ftDBCode, new Point(XOffsetWerte, PosY));
                    cx.DrawText(ftDBBemerkung, new Point(XOffsetWerte + 270, PosY));

                    // The row advances by the taller of code and remark, so wrapped text in either
                    // column cannot overlap the next row.
                    PosY = PosY + (int)Math.Max(ftDBCode.Height, ftDBBemerkung.Height);
                }

                PosY = PosY + DEFAULT_LINE_HEIGHT;
                cx.DrawLine(pLineRow, new Point(OFFSET_X, PosY), new Point(MAX_WIDTH, PosY));
                PosY = PosY + JOURNAL_HEADER_LINE_HEIGHT;

                RowCounter++;
                if (RowCounter % NotificationIntervall == 0)
                {
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Coupons, Seite " + tempVisuals.Count.ToString(), ((double)RowCounter / (double)Rows) * 100, AktuelleListe));
                    }
                }

                if (PosY + 15 >= ListenBO.MAX_HEIGHT || cx == null)
                {
                    DrawWasserzeichen(Wasserzeichen, cx);
                }// Last Page
            }

            // With an empty selection, the one page gets the protocol-list heading and the
            // watermark.
            if (cx == null)
            {
                if (StatusChanged != null)
                {
                    StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Coupons, Seite 1/1", 100, AktuelleListe));
                }
                CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                PosY = DrawUeberschriften_Protokoll(pLineTable, PosY, cx, true);
            }

            DrawWasserzeichen(Wasserzeichen, cx);

            if (StatusChanged != null)
            {
                StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Coupons", 100, AktuelleListe));
            }

            foreach (var t in tempDCs)
                if (string.IsNullOrEmpty(t.Group)) t.Group = "B";
            CreatePackage(tempVisuals, tempDCs, "", false);

            SaveFilter();
        }

        /// <summary>
        /// Draws PZN at x 40, the name at 110 and the remark at 410. The description follows 26
        /// units lower at x 110. PosY then advances through ref by the description's height plus
        /// 13.
        /// </summary>
        private void DrawLineHeader_Coupon(Coupon e, ref int iPosY, TDrawingContext cx)
        {
            double iOffsetX = ListenBO.OFFSET_X;

            Brush b = Brushes.Black;
            cx.DrawText(BOs.R.GetText(e.PZN.ToString(), false, false, 12, b), new Point(iOffsetX, iPosY));
            iOffsetX = iOffsetX + 70;

            cx.DrawText(BOs.R.GetText(e.Bezeichnung, false, false, 12, b), new Point(iOffsetX, iPosY));
            iOffsetX = iOffsetX + 300;

            cx.DrawText(BOs.R.GetText(e.Bemerkung, false, false, 12, b), new Point(iOffsetX, iPosY));
            iOffsetX = iOffsetX + 400;

            iPosY = iPosY + 19 + 7;
            iOffsetX = 100 + 10;

            FormattedText ftDBL = BOs.R.GetText(e.Beschreibung, false, false, 12,b);
            cx.DrawText(ftDBL, new Point(iOffsetX, iPosY));
            iPosY = iPosY + (int)ftDBL.Height;

            iPosY = iPosY + DEFAULT_LINE_HEIGHT;
        }

        /// <summary>
        /// Uses the short letterhead and a title from c, or a generic one when c is null. Returns
        /// 70 + 40 + 14 + 2 = 126.
        /// </summary>
        private int DrawUeberschriften_Coupon(Coupon c, Pen pLine1, int iPosY, TDrawingContext cx, bool bFirstPage)
        {
            iPosY = 0;

            iPosY = DrawBriefkopf(iPosY, cx, null, false);
            iPosY = ListenBO.ANSCHRIFT_HEIGHT;

            Brush b = new SolidColorBrush(Color.FromRgb(90, 90, 90));
            if (c == null)
                cx.DrawText(BOs.R.GetText("Ausgewählte Coupons", true, false, 20, b), new Point(ListenBO.OFFSET_X, iPosY));
            else
                cx.DrawText(BOs.R.GetText(c.Bezeichnung, true, false, 20, b), new Point(ListenBO.OFFSET_X, iPosY));

            iPosY = iPosY + 40;

            double iOffsetX = ListenBO.OFFSET_X;

            cx.DrawText(BOs.R.GetText("PZN", false, false, 12), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + 70;
            cx.DrawText(BOs.R.GetText("Bezeichung", false, false, 12), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + 300;
            cx.DrawText(BOs.R.GetText("Bemerkung", false, false, 12), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + 400;
            iPosY = iPosY + JOURNAL_HEADER_HEIGHT;
            cx.DrawLine(pLine1, new Point(OFFSET_X, iPosY), new Point(MAX_WIDTH, iPosY));
            iPosY = iPosY + JOURNAL_HEADER_LINE_HEIGHT;

            return iPosY;
        }
        public List<Protokoll> ProtokollPositionen { get; set; }
        /// <summary>
        /// Builds the list of selected protocol entries under the lock. An empty selection yields
        /// one page with the watermark message.
        /// </summary>
        public void CreateProtokollSelektiv()
        {
            lock (DT.ASEntities)
            {
                string Wasserzeichen = "";
                if (!this.ProtokollPositionen.Any())
                    Wasserzeichen = "Es sind keine Protokoll-Einträge ausgewählt.";

                CreateProtokollVisuals(this.ProtokollPositionen, Wasserzeichen);
            }
        }

        /// <summary>
        /// One block per protocol entry: the header row, then each line of Detailtext split on LF,
        /// wrapped at 610 and drawn at x 110. A text line that would come within 15 units of 980
        /// moves to a new page, which repeats the page heading and the entry's header row. A thin
        /// rule closes each entry.
        /// </summary>
        private void CreateProtokollVisuals(List<Protokoll> lstEintraege, string Wasserzeichen)
        {
            Pen pLineRow = new Pen(Brushes.Black, 0.50D);
            Pen pLineTable = new Pen(Brushes.Black, 1.00D);

            int PosY = 0;
            int RowCounter = 0;
            int Rows = lstEintraege.Count;
            int NotificationIntervall = 0;

            NotificationIntervall = Convert.ToInt32((Rows * this.PercentNotify) / 100);
            if (NotificationIntervall == 0)
                NotificationIntervall = 1;

            // Da div. Exceptions, daher ohne lock auf verwendete Storage Listen arbeiten.
            List<TDrawingVisual> tempVisuals = null;
            List<TDrawingContext> tempDCs = null;
            tempVisuals = new List<TDrawingVisual>();
            tempDCs = new List<TDrawingContext>();
            TDrawingVisual visual = null;
            TDrawingContext cx = null;

            foreach (var e in lstEintraege)
            {
                // A new page starts when the header row plus one line no longer fit (PosY >= 946),
                // or before the first entry.
                if (PosY + 15 + 19 >= ListenBO.MAX_HEIGHT || cx == null)
                {
                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                    PosY = DrawUeberschriften_Protokoll(pLineTable, PosY, cx, cx == null);
                }

                DrawLineHeader_Protokoll(e, PosY, cx);
                PosY = PosY + 19;

                // Splitting on LF alone leaves a CR at the end of lines that ended in CRLF.
                foreach(var s in e.Detailtext.Split('\n').ToList())
                {
                    FormattedText ftDBL = BOs.R.GetText(s, false, false, 12);
                    ftDBL.MaxTextWidth = 610;

                    // Continuation pages repeat the entry's header row, so each text line can be
                    // traced to its entry.
                    if (PosY + ftDBL.Height + 15 >= ListenBO.MAX_HEIGHT || cx == null)
                    {
                        CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                        PosY = DrawUeberschriften_Protokoll(pLineTable, PosY, cx, cx == null);
                        DrawLineHeader_Protokoll(e, PosY, cx);
                        PosY = PosY + 19;
                    }

                    cx.DrawText(ftDBL, new Point(OFFSET_X + 70, PosY));
                    PosY += (int)Math.Ceiling(ftDBL.Height);
                }
                
                PosY = PosY + 6;
                cx.DrawLine(pLineRow, new Point(OFFSET_X, PosY), new Point(MAX_WIDTH, PosY));
                PosY = PosY + JOURNAL_HEADER_LINE_HEIGHT;

                RowCounter++;
                if (RowCounter % NotificationIntervall == 0)
                {
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Protokoll, Seite " + tempVisuals.Count.ToString(), ((double)RowCounter / (double)Rows) * 100, AktuelleListe));
                    }
                }

                if (PosY + 15 >= ListenBO.MAX_HEIGHT || cx == null)
                {
                    DrawWasserzeichen(Wasserzeichen, cx);
                }// Last Page
            }

            if (cx == null)
            {
                if (StatusChanged != null)
                {
                    StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Protokoll, Seite 1/1", 100, AktuelleListe));
                }
                CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
                PosY = DrawUeberschriften_Protokoll(pLineTable, PosY, cx, true);
            }

            DrawWasserzeichen(Wasserzeichen, cx);

            if (StatusChanged != null)
            {
                StatusChanged(this, new BLL.Events.StatusChangedEventArgs("Protokoll", 100, AktuelleListe));
            }

            foreach (var t in tempDCs)
                if (string.IsNullOrEmpty(t.Group)) t.Group = "B";
            CreatePackage(tempVisuals, tempDCs, "", false);

            SaveFilter();
        }

        /// <summary>
        /// Columns at x 40, 110, 230, 330 and 430, matching DrawUeberschriften_Protokoll. A missing
        /// Benutzer prints empty. PosY is not advanced here; the caller adds 19.
        /// </summary>
        private void DrawLineHeader_Protokoll(Protokoll protokoll, int iPosY, TDrawingContext cx)
        {
            double iOffsetX = ListenBO.OFFSET_X;

            Brush b = Brushes.Black;
            cx.DrawText(BOs.R.GetText(protokoll.ProtokollNr.ToString(), false, false, 12, b), new Point(iOffsetX, iPosY));
            iOffsetX = iOffsetX + 70;

            cx.DrawText(BOs.R.GetText(protokoll.Zeitpunkt.ToString("dd.MM.yyyy HH:mm:ss"), false, false, 12, b), new Point(iOffsetX, iPosY));
            iOffsetX = iOffsetX + 120;

            cx.DrawText(BOs.R.GetText(protokoll.Benutzer != null ? protokoll.Benutzer.BenutzerName : "", false, false, 12, b), new Point(iOffsetX, iPosY));
            iOffsetX = iOffsetX + 100;

            cx.DrawText(BOs.R.GetText(protokoll.Node, false, false, 12, b), new Point(iOffsetX, iPosY));
            iOffsetX = iOffsetX + 100;

            cx.DrawText(BOs.R.GetText(Utils.GetTypText(protokoll.Typ), false, false, 12, b), new Point(iOffsetX, iPosY));

        }

        /// <summary>
        /// Short letterhead, title, and five column captions with a rule. Returns 70 + 40 + 14 + 2
        /// = 126.
        /// </summary>
        private int DrawUeberschriften_Protokoll(Pen pLine1, int iPosY, TDrawingContext cx, bool bFirstPage)
        {
            iPosY = 0;

            iPosY = DrawBriefkopf(iPosY, cx, null, false);
            iPosY = ListenBO.ANSCHRIFT_HEIGHT;

            Brush b = new SolidColorBrush(Color.FromRgb(90, 90, 90));
            cx.DrawText(BOs.R.GetText("Ausgewählte Protokolleinträge", true, false, 20, b), new Point(ListenBO.OFFSET_X, iPosY));

            iPosY = iPosY + 40;

            double iOffsetX = ListenBO.OFFSET_X;

            cx.DrawText(BOs.R.GetText("ProtokollNr", false, false, 12), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + 70;
            cx.DrawText(BOs.R.GetText("Zeitpunkt", false, false, 12), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + 120;
            cx.DrawText(BOs.R.GetText("Benutzer", false, false, 12), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + 100;
            cx.DrawText(BOs.R.GetText("Rechnername", false, false, 12), new Point(iOffsetX, iPosY - 1));
            iOffsetX = iOffsetX + 100;
            cx.DrawText(BOs.R.GetText("Typ", false, false, 12), new Point(iOffsetX, iPosY - 1));
            iPosY = iPosY + JOURNAL_HEADER_HEIGHT;
            cx.DrawLine(pLine1, new Point(OFFSET_X, iPosY), new Point(MAX_WIDTH, iPosY));
            iPosY = iPosY + JOURNAL_HEADER_LINE_HEIGHT;

            return iPosY;
        }

        /// <summary>
        /// True only when a stamp was saved for this list kind and it equals CS. Kinds that have no
        /// stamp give false.
        /// </summary>
        public bool IsUpToDate(ListenArt la, string CS)
        {
            var st = ListenStatus.FirstOrDefault(n => n.Item1 == la);
            if (st == null)
                return false;

            else if (st.Item2 == CS)
                return true;
            else
                return false;
        }

        public void ClearStatus(ListenArt la)
        {
            var st = ListenStatus.FirstOrDefault(n => n.Item1 == la);
            if (st != null)
                ListenStatus.Remove(st);
        }

        /// <summary>
        /// Replaces any earlier stamp for the kind. The new tuple is appended, so it moves to the
        /// end of the list.
        /// </summary>
        private void SaveStatus(ListenArt la, string CS)
        {
            var st = ListenStatus.FirstOrDefault(n => n.Item1 == la);
            if (st == null)
            {
                st = new Tuple<ListenArt, string>(la, CS);
                ListenStatus.Add(st);
            }
            else
            {
                ListenStatus.Remove(st);
                st = new Tuple<ListenArt, string>(la, CS);
                ListenStatus.Add(st);
            }
        }

        private string _CurrentFilter = "";
        /// <summary>
        /// The stamp is only the sort key followed by a space, for example "2 " for Datum.
        /// </summary>
        private string GetFilter()
        {
            return this.Sortierung.ToString() + " ";
        }
        private void SaveFilter()
        {
            _CurrentFilter = this.GetFilter();

        }

        /// <summary>
        /// _CurrentFilter starts empty and never equals a stamp, so this is false until a first
        /// build calls SaveFilter.
        /// </summary>
        public bool CurrentFilterIsSame()
        {
            return _CurrentFilter == this.GetFilter();
        }
        /// <summary>
        /// Saves the stamp from ViewAccess.GetJournalSMStammCS for the current list kind, but only
        /// when EnableOptimization is set.
        /// </summary>
        private void DoSaveStatus()
        {
            if (this.EnableOptimization)
                this.SaveStatus(AktuelleListe, ViewAccess.GetJournalSMStammCS());
        }

        public int Sortierung { get; set; }

        public ListenArt AktuelleListe { get; set; }

        public PrintDialog PrintDialog
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the page count to int.MaxValue.
        /// </summary>
        public void SetNoPreviewDocuments()
        {
            this.PREVIEW_PAGECOUNT = int.MaxValue;
        }

        public String FilterText
        {
            get;
            set;
        }

        /// <summary>
        /// Returns an empty string for request and coupon prints, whatever Sortierung holds. Other
        /// kinds get the phrase for the sort key, and an unknown key also gives an empty string.
        /// </summary>
        private string GetSortierung()
        {
            if (this.AktuelleListe == ListenArt.GutschriftsanforderungDruck)
                return "";

            else if (this.AktuelleListe == ListenArt.CouponDruck)
                return "";

            else if (Sortierung == SORTIERUNG_ERFASSUNGSREIHENFOLGE)
                return "in Erfassungsreihenfolge";
            else if (Sortierung == SORTIERUNG_DATUM)
                return "nach Datum";
            else if (Sortierung == SORTIERUNG_BELEG)
                return "nach Beleg";
            else
                return "";
        }

        public String SortierungsText
        {
            get;
            set;
        }


        public Boolean EnableOptimization { get; set; }

        public int PageCount { get; set; }

        public int CurrentPageNumber { get; set; }

        public bool UniqueDocPath { get; set; }


        /// <summary>
        /// Finishes every page with a footer at y 1030 (print date, optional parameter text,
        /// program title), a page number and the demo mark, then closes it. Pages with both PageNum
        /// and PageNumFrom show those numbers. All others use a running count per group, with the
        /// group size as total, or ? in preview. The pages then become the current document with
        /// DocumentEvent. When documents are to be appended, they are merged with the stored
        /// documents and shown through DisplayXPS instead.
        /// </summary>
        private void CreatePackage(List<TDrawingVisual> visuals, List<TDrawingContext> dcs, String sEinschraenkung, Boolean bPreview, List<Dokument> lstDokumenteAppend = null, object printedObject = null)
        {
            InitConsts();

            // Null visuals get one empty page so the loop below still has a context to finish. dcs
            // is replaced along with it.
            if (visuals == null)
            {
                visuals = new List<TDrawingVisual>();
                visuals.Add(new TDrawingVisual());
                dcs = new List<TDrawingContext>();
                dcs.Add(visuals.Last().RenderOpen());
            }

            sEinschraenkung = GetFooter(sEinschraenkung);
            {
                var druckdatum = DateTime.Now;
                var n = 1;
                var m = 1;


                // Starts out different from the groups the Visuals methods assign, so the first
                // page sets n and m. Example: groups B, B, C give "Seite 1 von 2", "Seite 2 von
                // 2", then "Seite 1 von 1".
                var group = "xx";
                string strDokVorbereitung = GetDokumentUeberschrift() + " Aufbereitung ...  ";
                for (int i = 0; i < dcs.Count; i++)
                {
                    if (group != null && group != dcs[i].Group)
                    {
                        group = dcs[i].Group;
                        n = 1;
                        m = dcs.Count(j => j.Group == group);
                    }

                    // Reports progress every 10 pages while the footers are stamped.
                    if (i % 10 == 0 || i == dcs.Count)
                    {
                        if (StatusChanged != null)
                        {
                            StatusChanged(this, new BLL.Events.StatusChangedEventArgs(strDokVorbereitung + i.ToString(), ((double)i / dcs.Count) * 100, AktuelleListe));
                        }
                    }
                    // One timestamp for all pages, so every footer of one document shows the same
                    // time.
                    dcs[i].c.DrawText(BOs.R.GetText("Druck vom " + druckdatum.ToString("dd.MM.yyyy") + ", " + druckdatum.ToString("HH:mm:ss") + sEinschraenkung + " - aus " + Consts.PROGTITLE, false, false), new Point(ListenBO.OFFSET_X, 1030));
                    // PageNum without PageNumFrom falls through to the running counter, as the
                    // Auswertungsprotokoll pages do.
                    if (dcs[i].PageNum != null)
                    {
                        if (dcs[i].PageNumFrom != null)
                            dcs[i].c.DrawText(BOs.R.GetText("Seite " + dcs[i].PageNum.Value.ToString() + " von " + dcs[i].PageNumFrom.Value.ToString(), false, true), new Point(ListenBO.MAX_WIDTH, 1030));
                        else
                            dcs[i].c.DrawText(BOs.R.GetText("Seite " + (n++).ToString() + " von " + (bPreview ? "?" : m.ToString()), false, true), new Point(ListenBO.MAX_WIDTH, 1030));
                    }
                    else
                        dcs[i].c.DrawText(BOs.R.GetText("Seite " + (n++).ToString() + " von " + (bPreview ? "?" : m.ToString()), false, true), new Point(ListenBO.MAX_WIDTH, 1030));

                    // The demo mark is drawn last, over the content, before the drawing is closed.
                    DrawDemo(dcs[i], this);

                    // Closing is the last step per page, after footer and demo mark, so every
                    // page's content is complete before VisualsToXPS or VisualsToXPSPart writes
                    // the visuals.
                    dcs[i].c.Close();
                }
            }
            // The drawn pages become one XPS part, followed by each stored document fetched
            // through DocumentManager with its IstDemo flag. All parts form one PrintGroup, which
            // is merged into a new zip with its own FixedDocument.
            if (lstDokumenteAppend != null)
            {
                var xpsRes = VisualsToXPSPart(visuals, bPreview);
                visuals.Clear();
                dcs.Clear();

                var xpsGrouped = new PrintGroup(false);
                xpsGrouped.lstXPSRes.Add(xpsRes);

                foreach (Dokument dok in lstDokumenteAppend)
                {
                    var res = new XPSResult();
                    res.ResultBytes = DocumentManager.GetDocument(dok.DokumentDBInfo, dok.DokumentdatenId);
                    res.IstDemo = dok.IstDemo;
                    xpsGrouped.lstXPSRes.Add(res);
                }

                byte[] bCurrentDok;
                using (MemoryStream msOut = new MemoryStream())
                {
                    SelsaVio.ZipManager zipOut = new SelsaVio.ZipManager(msOut);
                    var lstGrouped = new List<PrintGroup>();
                    lstGrouped.Add(xpsGrouped);
                    // Merged without print date or page-total text. The returned counter sizes the
                    // master document.
                    var iPages = MergePages(null, lstGrouped, null, msOut, zipOut);
                    CreateMasterDocument(zipOut, iPages);
                    zipOut.Close();
                    bCurrentDok = msOut.ToArray();
                }
                DisplayXPS(bCurrentDok, bPreview);
            }
            else
            {
                VisualsToXPS(visuals, bPreview);
                if (DocumentEvent != null)
                {
                    var xpsDoc = GetXpsDocument();
                    DocumentEvent(this, new BLL.Events.ListenEventArgs(xpsDoc, AktuelleListe, bPreview, this, printedObject));
                }
            }

            // Both lists are cleared, so a caller's lists are empty once packaging returns.
            visuals.Clear();
            dcs.Clear();
        }

        /// <summary>
        /// A non-empty restriction becomes ". Parameter: " plus the text; an empty one stays empty,
        /// so the footer gets no suffix.
        /// </summary>
        private string GetFooter(string sEinschraenkung)
        {
            if (sEinschraenkung.Length > 0)
                sEinschraenkung = ". Parameter: " + sEinschraenkung;
            return sEinschraenkung;
        }
        /// <summary>
        /// Writes the pages into a new package in a new memory stream, which becomes the current
        /// document. The package is registered in PackageStore under the pack URI, because
        /// XpsDocument and later readers resolve it through that URI. Each visual is written with
        /// an A4 portrait ticket, with progress every 10 pages and at the last page. PageCount is
        /// set to the number of pages written.
        /// </summary>
        private void VisualsToXPS(List<TDrawingVisual> visuals, Boolean bPreview)
        {
            _ms = new MemoryStream();
            _package = Package.Open(_ms, FileMode.Create);

            // With UniqueDocPath, a GUID makes every URI distinct, so earlier documents stay
            // registered. Without it the URI repeats, and the previous package under it is removed
            // first. Preview adds _p.
            if (UniqueDocPath)
                _docPath = "pack://" + GetPrintTicketName() + (bPreview ? "_p" : "") + Guid.NewGuid().ToString("N") + ".xps";
            else
                _docPath = "pack://" + GetPrintTicketName() + (bPreview ? "_p" : "") + ".xps";
            var documentUri = new Uri(_docPath);

            try
            {
                // Failures during removal are ignored, so a first registration under this URI
                // still goes ahead.
                PackageStore.RemovePackage(documentUri);
            }
            catch
            {
            }

            PackageStore.AddPackage(documentUri, _package);

            XpsDocument xpsDocument = new XpsDocument(_package, CompressionOption.NotCompressed, documentUri.AbsoluteUri);
            SerializerWriterCollator writer = XpsDocument.CreateXpsDocumentWriter(xpsDocument).CreateVisualsCollator();
            writer.BeginBatchWrite();

            // The same ticket is used for every page: portrait, ISO A4.
            PrintTicket pt = new PrintTicket();
            {
                pt.PageOrientation = PageOrientation.Portrait;
                pt.PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);
            }

            var iVisualCount = 0;
            foreach (TDrawingVisual v in visuals)
            {
                iVisualCount++;
                writer.Write(v.GetCurrent(), pt);

                if (iVisualCount % 10 == 0 || iVisualCount == visuals.Count)
                {
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new BLL.Events.StatusChangedEventArgs(GetDokumentUeberschrift() + " Aufbereitung ...  " + iVisualCount.ToString() + "/" + visuals.Count.ToString(), ((double)iVisualCount / visuals.Count) * 100, AktuelleListe));
                    }
                }
            }

            // EndBatchWrite is called only after at least one page was written.
            if (visuals.Count > 0)
                writer.EndBatchWrite();

            // Callers read the page count of the last document from here.
            this.PageCount = visuals.Count;
            xpsDocument.Close();
        }


        /// <summary>
        /// Finishes pages the way CreatePackage does, but the footer depends on bPreview. Preview
        /// pages get the current date and "Seite n von ?"; other pages get fixed footer and page
        /// texts. The pages become an XPSResult for merging instead of the current document.
        /// </summary>
        private XPSResult CreatePartPackage(List<TDrawingVisual> visuals, List<TDrawingContext> dcs, String sEinschraenkung, Boolean bPreview, string sDruckdatum, List<Dokument> lstDokumenteAppend = null)
        {
            InitConsts();

            if (visuals == null)
            {
                visuals = new List<TDrawingVisual>();
                visuals.Add(new TDrawingVisual());
                dcs = new List<TDrawingContext>();
                dcs.Add(visuals.Last().RenderOpen());
            }

            sEinschraenkung = GetFooter(sEinschraenkung);
            {
                var druckdatum = DateTime.Now;

                var n = 1;
                var m = 1;
                var group = "xx";

                string strDokVorbereitung = GetDokumentUeberschrift() + " Aufbereitung ...  ";
                for (int i = 0; i < dcs.Count; i++)
                {
                    if (group != null && group != dcs[i].Group)
                    {
                        group = dcs[i].Group;
                        n = 1;
                        m = dcs.Count(j => j.Group == group);
                    }

                    // In preview, the total stays ? because the merged document's size is not
                    // known yet.
                    if (bPreview)
                    {
                        dcs[i].c.DrawText(BOs.R.GetText("Druck vom " + druckdatum.ToString("dd.MM.yyyy") + ", " + druckdatum.ToString("HH:mm:ss") + sEinschraenkung + " - aus " + Consts.PROGTITLE, false, false), new Point(ListenBO.OFFSET_X, 1030));
                        dcs[i].c.DrawText(BOs.R.GetText("Seite " + (n++).ToString() + " von " + (bPreview ? "?" : m.ToString()), false, true), new Point(ListenBO.MAX_WIDTH, 1030));
                    }
                    else
                    {
                        dcs[i].c.DrawText(BOs.R.GetText("Druck vom 12.34.5678, 90:12:34" + sEinschraenkung + " - aus " + Consts.PROGTITLE, false, false), new Point(ListenBO.OFFSET_X, 1030));
                        dcs[i].c.DrawText(BOs.R.GetText("Seite 12345 von 67890", false, true), new Point(ListenBO.MAX_WIDTH, 1030));
                    }
                    DrawDemo(dcs[i], this);

                    dcs[i].c.Close();
                }
            }
            var xpsRes = VisualsToXPSPart(visuals, bPreview);
            visuals.Clear();
            dcs.Clear();
            return xpsRes;
        }

        /// <summary>
        /// Serializes the pages into a standalone XPS byte array. The package is registered under a
        /// fresh GUID URI only while writing and is unregistered afterwards, so parts never collide
        /// with each other or with the current document.
        /// </summary>
        private XPSResult VisualsToXPSPart(List<TDrawingVisual> visuals, Boolean bPreview)
        {
            XPSResult xpsRes = new XPSResult();
            // A new GUID per call, so parallel or repeated parts get distinct URIs.
            var isoStore = new Uri("pack://" + Guid.NewGuid().ToString() + (bPreview ? "_p" : "") + ".xps");

            using (var ms = new MemoryStream())
            {

                Package package = Package.Open(ms, FileMode.Create);

                PackageStore.AddPackage(isoStore, package);

                XpsDocument xpsDocument = new XpsDocument(package, CompressionOption.NotCompressed, isoStore.AbsoluteUri);
                SerializerWriterCollator writer = XpsDocument.CreateXpsDocumentWriter(xpsDocument).CreateVisualsCollator();
                writer.BeginBatchWrite();

                PrintTicket pt = new PrintTicket();
                {
                    pt.PageOrientation = PageOrientation.Portrait;
                    pt.PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);
                }

                for (int i = 0; i < visuals.Count; i++)
                {
                    writer.Write(visuals[i].GetCurrent(), pt);
                    // Each visual is released right after writing. The list keeps its length, so
                    // Pages below still equals the number of pages written.
                    visuals[i] = null;
                }


                if (visuals.Count > 0)
                    writer.EndBatchWrite();
                xpsDocument.Close();
                xpsRes.Pages = visuals.Count;

                xpsRes.ResultBytes = ms.ToArray();
            }
            // Removal errors are ignored; the bytes have already been copied out.
            try
            {
                PackageStore.RemovePackage(isoStore);
            }
            catch
            {
            }
            return xpsRes;
        }
        /// <summary>
        /// Opens a new page and appends both visual and context, so page i and context i stay
        /// paired for CreatePackage. Through ref, the caller's visual and cx now point at the new
        /// page. Its Offset applies the page margins.
        /// </summary>
        private static void CreateNewEmptyVisual(List<TDrawingVisual> tempVisuals, List<TDrawingContext> tempDCs, ref TDrawingVisual visual, ref TDrawingContext cx)
        {
            visual = new TDrawingVisual();
            visual.Offset = new Vector(OFFSET_X, OFFSET_Y);
            cx = visual.RenderOpen();
            tempVisuals.Add(visual);
            tempDCs.Add(cx);
        }

        /// <summary>
        /// Reopens the current package from the start of _ms, replacing _package. Returns null when
        /// there is no stream or it can no longer seek, as after disposal.
        /// </summary>
        public XpsDocument GetXpsDocument()
        {
            if (_ms != null && _ms.CanSeek)
            {
                _ms.Seek(0, SeekOrigin.Begin);


                _package = Package.Open(_ms, FileMode.Open);
                return new XpsDocument(_package, CompressionOption.NotCompressed, _docPath);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the override when one is set, otherwise the whole current stream. The stream
        /// must exist.
        /// </summary>
        public byte[] GetDocumentBytes()
        {
            // Dokumentenbytes werden benötigt um z.b. die PDF-Bytestreams zu erzeugen, die für die PDF-Anhänge benötigt werden
            // Bevor die neuen PDFs erzeugt werden, wird ein Override der Bytes gesetzt, damit nicht die reine Hauptansicht (ohne PDF-Inhalte) als Basis verwendet wird.
            if (_DocumentBytesOverride != null)
                return _DocumentBytesOverride;

            if (_ms.CanSeek)
                return _ms.ToArray();
            else
                return null;

        }

        public Byte[] DocumentBytesOverride
        {
            set
            {
                _DocumentBytesOverride = value;
            }
        }

        /// <summary>
        /// Renders a thumbnail from a freshly reopened view of the current document.
        /// </summary>
        public byte[] GetDocumentBitmapThumb()
        {
            return XPSHelper.GetDocumentBitmapThumbFromXPS(this.GetXpsDocument());
        }

        /// <summary>
        /// Adds an empty page with the standard margins and returns its visual. Its context is
        /// appended to dcs at the same index.
        /// </summary>
        private TDrawingVisual CreateLeereSeite(List<TDrawingVisual> visuals, List<TDrawingContext> dcs)
        {
            visuals.Add(new TDrawingVisual());
            dcs.Add(visuals.Last().RenderOpen());
            visuals.Last().Offset = new Vector(OFFSET_X, OFFSET_Y);
            return visuals.Last();
        }

        /// <summary>
        /// Scales an image to fit the space left on the page and centers it in a framed rectangle.
        /// Example at 96 dpi: an image 1000 wide and 500 high with iPosY 100 gets target height 980
        /// - 100 - 50 = 830 and width 670. The ratios are 0.83 and 0.67, so 0.67 applies. The
        /// result is 670 by 335, placed at x 40 + (680 - 670) / 2 = 45 and y 120, and 335 is
        /// returned.
        /// </summary>
        static public double DrawImageToXPS(byte[] data, int Rotation, int iPosY, TDrawingContext cx, System.Windows.Media.Pen pBlack)
        {

            /* Scale Image to Document-Frame */
            var ms = new MemoryStream(data);
            var img = new BitmapImage();
            img.BeginInit();

            ms.Seek(0, SeekOrigin.Begin);

            img.StreamSource = ms;

            // Only 90, 180 and 270 rotate; any other value keeps the image as stored.
            if (Rotation == 180)
                img.Rotation = System.Windows.Media.Imaging.Rotation.Rotate180;
            else if (Rotation == 90)
                img.Rotation = System.Windows.Media.Imaging.Rotation.Rotate90;
            else if (Rotation == 270)
                img.Rotation = System.Windows.Media.Imaging.Rotation.Rotate270;
            img.EndInit();
            // Freezing makes the decoded image immutable, so drawing and serialization can use it
            // on any thread.
            img.Freeze();


            // The smaller of the two ratios is used below, so the image keeps its aspect ratio and
            // fits both limits.
            double CurrentTargetHeight = (ListenBO.MAX_HEIGHT) - iPosY - 50;
            double CurrentTargetWidth = ListenBO.MAX_WIDTH - 50;

            double ScaleRatioHeight = CurrentTargetHeight / (img.Height);
            double ScaleRatioWidth = CurrentTargetWidth / (img.Width);
            double ScaleRatio = Math.Min(ScaleRatioHeight, ScaleRatioWidth);

            double NewHeight = ScaleRatio * (img.Height);
            double NewWidth = ScaleRatio * (img.Width);

            // Centered between x 40 and 720, starting 20 below iPosY.
            Rect r = new Rect(40 + (((MAX_WIDTH - 40) - NewWidth) / 2), iPosY + 20, NewWidth, NewHeight);

            cx.c.DrawRectangle(null, pBlack, r);
            cx.c.DrawImage(img, r);
            return NewHeight;

        }

        /// <summary>
        /// Makes merged bytes the current document. They are registered under the non-unique pack
        /// URI, replacing any package there, and DocumentEvent is raised with bPartOnly as the
        /// preview flag and no printed object.
        /// </summary>
        private void DisplayXPS(byte[] bCurrentDok, Boolean bPartOnly)
        {
            _ms = new MemoryStream(bCurrentDok);
            _package = Package.Open(_ms, FileMode.Open);
            _docPath = "pack://" + GetPrintTicketName() + ".xps";

            var documentUri = new Uri(_docPath);

            try
            {
                PackageStore.RemovePackage(documentUri);
            }
            catch
            {
            }

            PackageStore.AddPackage(documentUri, _package);

            if (DocumentEvent != null)
            {
                var xpsDoc = GetXpsDocument();
                DocumentEvent(this, new BLL.Events.ListenEventArgs(xpsDoc, AktuelleListe, bPartOnly, this, null));
            }
        }

        /// <summary>
        /// Feeds every part of every group into MergeXPS. iPageCount starts at 1, and it and
        /// bFirstPage are passed by ref, so what one part does to them carries into the next part
        /// and group. The final counter is returned for CreateMasterDocument.
        /// </summary>
        int MergePages(string sDruckdatum, List<PrintGroup> lstGrouped, string SeitenBis, MemoryStream msOut, ZipManager zipOut)
        {
            int iPageCount = 1;

            bool bFirstPage = true;
            /* Main */
            for (int icnt = 0; icnt < lstGrouped.Count; icnt++)
            {
                foreach (XPSResult xpsRes in lstGrouped[icnt].lstXPSRes)
                {
                    using (MemoryStream msIn = new MemoryStream(xpsRes.ResultBytes))
                    {
                        ZipInManager zipIn = new ZipInManager(msIn);
                        XPSOptimization.MergeXPS(msOut, zipIn, zipOut, ref iPageCount, ref bFirstPage, SeitenBis, sDruckdatum, xpsRes.IstDemo, true);
                    }
                }

                if (StatusAdd != null)
                {
                    StatusAdd(this, new BLL.Events.StatusChangedEventArgs(AktuelleListe));
                }

            }
            return iPageCount;
        }

        /// <summary>
        /// Lists pages 1 through PageCount - 1, matching a counter that starts at 1. PageCount 4
        /// writes entries for Pages/1.fpage to Pages/3.fpage. The XML goes through a StreamWriter
        /// into a memory stream, which is rewound and added to the zip.
        /// </summary>
        static public void CreateMasterDocument(SelsaVio.ZipManager zipOut, int PageCount)
        {
            string sFD = "<FixedDocument xmlns=\"http://schemas.microsoft.com/xps/2005/06\">";
            string sPC1 = "<PageContent Source=\"Pages/";
            string sPC2 = ".fpage\" />";
            string sFD2 = "</FixedDocument>";

            StringBuilder sbFixedDocument = new StringBuilder();
            sbFixedDocument.Append(sFD);

            // Starts at 1 and stops before PageCount; PageCount 1 writes an empty FixedDocument.
            for (int icnt = 1; icnt < PageCount; icnt++)
            {
                sbFixedDocument.Append(sPC1 + icnt.ToString() + sPC2);
            }

            sbFixedDocument.Append(sFD2);

            using (MemoryStream msIn = new MemoryStream())
            {
                using (StreamWriter sw = new StreamWriter(msIn))
                {
                    sw.Write(sbFixedDocument.ToString());
                    sw.Flush();
                    msIn.Seek(0, SeekOrigin.Begin);
                    // The stream must be flushed and rewound before this, otherwise the zip entry
                    // would receive no content.
                    zipOut.AddFileFromStream("FixedDocument.fdoc", "Documents\\1", msIn);

                }

            }
        }



        /// <summary>
        /// Draws the diagonal demo text on a page when the installation is not registered and the
        /// instance does not suppress the test-version mark.
        /// </summary>
        private static void DrawDemo(TDrawingContext cx, ListenBO pLBO)
        {
            if (!AIT2CouponingData.Fixwerte.IsRegistered() && !pLBO.NoTestversionWasserzeichen)
            {
                // Rotates 45 degrees counter-clockwise about the visual's origin. The Pop at the
                // end removes the transform, so later drawing on the page is not rotated.
                cx.PushTransform(new System.Windows.Media.RotateTransform(-45));

                Typeface tf = new Typeface(new System.Windows.Media.FontFamily("Tahoma"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

                FormattedText f = null;


                f = new FormattedText("Testversion - nicht lizenziert", BOs.R.Ci, FlowDirection.LeftToRight, tf, 28, Brushes.LightGray);


                f.MaxTextWidth = 800;
                f.TextAlignment = TextAlignment.Center;
                var x = -520.0;
                var y = 570.0;
                cx.DrawText(f, new Point(x, y));

                cx.Pop();
            }
        }

        /// <summary>
        /// Draws the text rotated 45 degrees counter-clockwise, bold and gray, centered within 800
        /// units. An empty string draws nothing. Text containing CRLF shows as separate centered
        /// lines.
        /// </summary>
        private static void DrawWasserzeichen(string Wasserzeichen, TDrawingContext cx)
        {
            if (Wasserzeichen != "")
            {
                cx.PushTransform(new System.Windows.Media.RotateTransform(-45));

                Typeface tf = new Typeface(new System.Windows.Media.FontFamily("Tahoma"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

                FormattedText f = null;


                f = new FormattedText(Wasserzeichen, BOs.R.Ci, FlowDirection.LeftToRight, tf, 28, Brushes.Gray);


                f.MaxTextWidth = 800;
                f.TextAlignment = TextAlignment.Center;
                var x = -520.0;
                var y = 600.0;
                cx.DrawText(f, new Point(x, y));

                cx.Pop();
            }
        }
        /// <summary>
        /// German month names with a trailing space, so a year can follow directly; January is
        /// Jänner. Values outside the twelve months give an empty string.
        /// </summary>
        private string GetMonthName(AIT2CouponingData.Fixwerte.Monate m)
        {
            string strReVal = "";
            switch (m)
            {
                case AIT2CouponingData.Fixwerte.Monate.Jan:
                    strReVal = "Jänner ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Feb:
                    strReVal = "Februar ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Mar:
                    strReVal = "März ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Apr:
                    strReVal = "April ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Mai:
                    strReVal = "Mai ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Jun:
                    strReVal = "Juni ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Jul:
                    strReVal = "Juli ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Aug:
                    strReVal = "August ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Sep:
                    strReVal = "September ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Okt:
                    strReVal = "Oktober ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Nov:
                    strReVal = "November ";
                    break;
                case AIT2CouponingData.Fixwerte.Monate.Dez:
                    strReVal = "Dezember ";
                    break;
            }
            return strReVal;
        }

        public String GetDokumentUeberschrift()
        {
            return "Dokument";
        }

        public string PrintTicketName { get; set; }
        public string GetPrintTicketName()
        {
            return this.PrintTicketName;
        }

        /// <summary>
        /// STA is needed by threads that create WPF objects. It is set before Start, since a
        /// running thread's apartment cannot be changed. The thread runs at the lowest priority.
        /// </summary>
        private void SetThreadSettingsAndStart(System.Threading.Thread t)
        {
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.Priority = System.Threading.ThreadPriority.Lowest;
            t.Start();
        }

        /// <summary>
        /// Starts the thread and blocks the caller until it ends.
        /// </summary>
        private void SetThreadSettingsAndJoin(System.Threading.Thread t)
        {
            SetThreadSettingsAndStart(t);
            t.Join();
        }

        /// <summary>
        /// Merges all groups into one zipped XPS and returns its bytes. The total page count is
        /// computed first, so the text " von N" can go to MergePages. StatusInit announces the
        /// number of groups, and memory is collected before merging starts.
        /// </summary>
        byte[] MergeXPS(string sDruckdatum, List<PrintGroup> lstGrouped)
        {
            // Seitenanzahl vorher berechnen
            byte[] bXPSZipOut = null;
            // Example: two groups with parts of 3 and 2 pages, and 4 pages, give 9, so the text
            // becomes " von 9".
            int iSeitenzahl = lstGrouped.Sum(n => n.lstXPSRes.Sum(m => m.Pages));

            // Statusmeldung vorbereiten
            string strSeiteVon = " von " + iSeitenzahl.ToString();

            if (StatusInit != null)
            {
                StatusInit(this, new BLL.Events.StatusChangedEventArgs("Druckaufbereitung... ", AktuelleListe, lstGrouped.Count));
            }

            // Frees memory before building the merged document in memory.
            CollectMemory();
            using (MemoryStream msOut = new MemoryStream())
            {
                SelsaVio.ZipManager zipOut = new SelsaVio.ZipManager(msOut);
                int iPageCount = MergePages(sDruckdatum, lstGrouped, strSeiteVon, msOut, zipOut);

                CreateMasterDocument(zipOut, iPageCount);

                zipOut.Close();
                bXPSZipOut = msOut.ToArray();

            }

            return bXPSZipOut;
        }

        /// <summary>
        /// Uses reflection to get WPF's internal ContextLayoutManager for the current dispatcher
        /// and run its UpdateLayout. It then waits for pending finalizers and forces a collection.
        /// The call depends on members that are not public, so InvokeMember throws when a framework
        /// lacks them.
        /// </summary>
        private static void CollectMemory()
        {
            Type typestatic = Assembly.GetAssembly(typeof(System.Windows.UIElement)).GetType("System.Windows.ContextLayoutManager");
            object o = typestatic.InvokeMember("From", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.NonPublic, null, null, new Dispatcher[] { Dispatcher.CurrentDispatcher });

            typestatic.InvokeMember("UpdateLayout", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance, null, o, null);

            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private static void WriteDebugDokument(byte[] bCurrentDok)
        {

        }
    }
}
