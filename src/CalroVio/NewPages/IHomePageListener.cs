/*
 * Callbacks that the home scanner screen sends to its handler: toggle changes, a confirmed or
 * cancelled book, scan results, search and text input, and navigation requests.
 */
using Widgets.Camera;

namespace CalroVio.NewPages;

/// <summary>What the home (scanner) screen reports.</summary>
internal interface IHomePageListener
{
    void OnAutoAddToCartChanged(bool value);

    void OnTorchChanged(bool value);

    void OpenSettings();

    void OnBookConfirmed(ISBN isbn);

    void OnBookConfirmationCancelled();

    void OnBarcodeScanned(FrameResult? frameResult);

    void OnSearch(string str);

    void OnTextChanged(string str);

    void OpenProfile();

    void OpenInfo();

    void OpenCart();
}
