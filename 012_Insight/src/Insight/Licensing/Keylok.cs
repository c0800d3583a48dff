using System;
using KeylokApi;

namespace Insight.Licensing
{
    /// <summary>
    /// Reads the licence held in the Keylok USB dongle's memory through its driver (KeylokDevice).
    /// Layout: words 0–1 the custom serial number (low, high), word 2 the flags (bit 0 locked,
    /// bit 1 authorised, bit 2 perpetual, bit 3 has a start date), word 3 one bit per product
    /// (bit n for Products value n), words 4 and 5 the start and expiry dates in days from
    /// 1 January 2000 (UTC).
    /// </summary>
    static class Keylok
    {
        const int serialLowAddress = 0, serialHighAddress = 1, flagsAddress = 2, productsAddress = 3, startDateAddress = 4, expiryDateAddress = 5;
        const int lockedFlag = 1, authorizedFlag = 2, perpetualFlag = 4, startDateFlag = 8;
        static readonly DateTime dayZero = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        static bool readAuthorized;
        static int flags;

        internal static bool IsPresent() { return KeylokDevice.Check(); }

        /// <summary>
        /// Opens the dongle's memory for reading; throws when no dongle answers.
        /// </summary>
        internal static void AuthorizeRead()
        {
            if (!IsPresent())
                throw new InvalidOperationException("No USB Dongle is attached.");
            readAuthorized = true;
            flags = Read(flagsAddress);
        }

        /// <summary>
        /// Re-reads the dongle's flags (and closes the read when the dongle is gone); force re-opens
        /// the read first.
        /// </summary>
        internal static void UpdateKeylok(bool force)
        {
            if (!IsPresent())
            {
                readAuthorized = false;
                return;
            }
            if (force)
                readAuthorized = true;
            if (readAuthorized)
                flags = Read(flagsAddress);
        }

        internal static bool IsLocked() { return (flags & lockedFlag) != 0; }
        internal static bool IsAuthorized() { return (flags & authorizedFlag) != 0; }
        internal static bool IsPerpetual() { return (flags & perpetualFlag) != 0; }
        internal static bool HasStartDate() { return (flags & startDateFlag) != 0; }

        internal static DateTime GetStartDate() { return dayZero.AddDays(Read(startDateAddress)); }

        internal static bool ThisProductAuthorized() { return (Read(productsAddress) & (1 << (int)InsightAppSetup.ThisProduct)) != 0; }

        /// <summary>
        /// The expiry date; a failed read gives DateTime.MinValue and the failure in exception.
        /// </summary>
        internal static DateTime CkExpDate(out Exception exception)
        {
            exception = null;
            try
            {
                return dayZero.AddDays(Read(expiryDateAddress));
            }
            catch (Exception ex)
            {
                exception = ex;
                return DateTime.MinValue;
            }
        }

        internal static uint ReadCustomSerialNo() { return (uint)(Read(serialLowAddress) & 0xFFFF) | ((uint)(Read(serialHighAddress) & 0xFFFF) << 16); }

        internal static void Terminate()
        {
            readAuthorized = false;
            KeylokDevice.Terminate();
        }

        static int Read(int address)
        {
            if (!readAuthorized)
                throw new InvalidOperationException("The USB Dongle's memory has not been opened for reading.");
            return KeylokDevice.ReadWord(address);
        }
    }
}
