// Messages about the player's account, purchases and friends.
using System.Collections.Generic;

namespace dkprotocol
{
    // The spender conversion offer was shown to the player.
    public class DisplayedSpenderConversionOffer
    {
    }

    public class DreadstoneToGemsConversion
    {
        public uint num_dreadstone;
    }

    public class SubmitEmailAddressRequest
    {
        public enum ReceiveEmailType
        {
            ALL = 0,
            DK_ONLY,
            EA_ONLY,
        }

        public enum SubmitEmailSource
        {
            MAIN_MENU = 0,
        }

        public string email_address = string.Empty;
        public ReceiveEmailType type;
        public SubmitEmailSource source;
    }

    public class SubmitEmailAddressResponse
    {
        public enum ResponseStatus
        {
            OK = 0,
            ERROR_ALREADY_SIGNED_UP = 1,    // the sign-up reward was given before
        }

        public ResponseStatus status;
    }

    // Claims the daily tribute for the listed friends (their user ids) who play the game.
    public class RequestDailyLoginRewards
    {
        public List<string> friends = new List<string>();
    }

    // Gold or stone bought for gems in the shop.
    public class PurchaseResources
    {
        public DungeonCubeResourceType resource_type;
        public uint amount;
    }

    public class PurchaseBoost
    {
        public uint boost_id;
    }

    // Asks the server to check a store transaction and grant its gems.
    public class ValidatePurchaseRequest
    {
        public string transaction_id = string.Empty;
        public string sku = string.Empty;
    }

    public class ValidatePurchaseResponse
    {
        public bool success;
        public string transaction_id = string.Empty;
        public uint gems;
    }

    public class SlotSpinRequest
    {
    }

    public class SlotSpinResponse
    {
    }
}
