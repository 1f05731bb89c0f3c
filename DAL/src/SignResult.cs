using System;

namespace DAL
{
    /// <summary>
    /// Antwort auf einen Signaturvorgang.
    /// </summary>
    public class SignResult
    {
        /// <summary>
        /// Antwort bedeutet: signiert
        /// </summary>
        public const bool SIGNED = true;
        /// <summary>
        /// Antwort bedeutet: nicht signiert
        /// </summary>
        public const bool UNSIGNED = false;
        /// <summary>
        /// Fortfahren mit dem weiteren Speicherprozess ist erlaubt
        /// </summary>
        public const bool CAN_CONTINUE = true;
        /// <summary>
        /// Fortfahren mit dem weiteren Speicherprozess ist nicht erlaubt
        /// </summary>
        public const bool NO_CONTINUE = false;


        /// <summary>
        /// Konstruktorimplementierung
        /// </summary>
        /// <param name="signator"></param>
        /// <param name="signed"></param>
        /// <param name="canContinue"></param>
        public SignResult(Benutzer signator, Boolean signed, Boolean canContinue)
        {
            // No validation: signator may be null, for example when nothing was signed.
            Signator = signator;
            // Signed and CanContinue are independent, so a result can be unsigned yet still allow
            // the save to continue; the SIGNED, UNSIGNED, CAN_CONTINUE and NO_CONTINUE constants
            // name these values for readable calls.
            Signed = signed;
            CanContinue = canContinue;
        }

        /// <summary>
        /// Signierer oder null
        /// </summary>
        public Benutzer Signator { get; set; }

        /// <summary>
        /// Rueckgabewert ob signiert wurde.
        /// </summary>
        public Boolean Signed { get; set; }

        /// <summary>
        /// Rueckgabewert ob weiterer Speicherprozess zulaessig ist.
        /// </summary>
        public Boolean CanContinue { get; set; }
    }
}
