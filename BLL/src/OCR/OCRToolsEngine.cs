/*
 * Declares the internal class OCRToolsEngine in BLL.OCR, with no members.
 */
using AIT2CouponingData;

namespace BLL.OCR
{
    internal class OCRToolsEngine
    {
    }

   
}
