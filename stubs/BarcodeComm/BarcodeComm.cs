// Stand-in for BarcodeComm, the wrapper of the barcode scanner driver (USB scanner for AIT2,
// keyboard/COM scanner through the AIT1 merchandise system): only the members the code calls.
// No scanner driver is attached: the AIT2 scanner reports "not found" (the dialog then falls back
// to keyboard input), the AIT1 scanner shows keyboard input, and handles stay zero. The structs
// are the layouts the driver posts with window message 0x1788.
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Threading;
using DAL;

public class BarcodeComm
{
    public delegate void dlgSchreibeFehler(Exception e);
    public delegate void dlgSchreibeFehlerEx(string typ, string fehler, Exception e);
    public delegate void dlgSchreibeMessage(string typ, string meldung);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NotificationData
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string pData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct USBScanNotificationData
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string pData;
    }

    public void Init(dlgSchreibeMessage msg, dlgSchreibeFehler err, dlgSchreibeFehlerEx errEx, bool bAIT1)
    {
        msg("BarcodeComm.Init", "kein Scannertreiber vorhanden");
    }

    public bool InitAIT2BarcodeScanner(dlgSchreibeMessage msg, dlgSchreibeFehler err, ref IntPtr pUSBScannerHandle, IntPtr hWindow, Dispatcher dispatcher, TextBlock txtStatus)
    {
        pUSBScannerHandle = IntPtr.Zero;
        return false;
    }

    public void InitAIT1BarcodeScanner(AIT1Connection connection, dlgSchreibeMessage msg, dlgSchreibeFehler err, dlgSchreibeFehlerEx errEx, ref IntPtr pKeyboardHandle, ref IntPtr pCOMHandle, Dispatcher dispatcher, TextBlock txtStatus)
    {
        pKeyboardHandle = IntPtr.Zero;
        pCOMHandle = IntPtr.Zero;
        dispatcher.Invoke(new Action(() => txtStatus.Text = "Barcodescanner: LANBETO, Tastatur"));
    }

    public void DetachAIT2BarcodeScanner(dlgSchreibeMessage msg, dlgSchreibeFehler err, ref IntPtr pUSBScannerHandle, IntPtr hWindow)
    {
        pUSBScannerHandle = IntPtr.Zero;
    }

    public void CloseHandles(ref IntPtr pKeyboardHandle, ref IntPtr pCOMHandle, ref IntPtr pUSBScannerHandle, dlgSchreibeMessage msg, dlgSchreibeFehler err, dlgSchreibeFehlerEx errEx)
    {
        pKeyboardHandle = IntPtr.Zero;
        pCOMHandle = IntPtr.Zero;
        pUSBScannerHandle = IntPtr.Zero;
    }
}
