/*
 * Maps each transaction type code to one transaction class and back, and converts transactions to
 * and from bytes using that mapping. Serialize writes the class's 4-byte code and then lets the
 * transaction write its own fields through a DataStream. Deserialize reads the code back, creates
 * the matching class by reflection and lets it read its fields. VerifyTransactionV1Entry reads one
 * framed entry from a file: a size prefix, a payload and a 16-byte MD5 digest. It checks the
 * digest before passing the payload to Deserialize. Both maps are static and are built once in the
 * static constructor, so every method sees the same mapping no matter which instance calls it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;

using UnityEngine;

namespace aldetor.transaction
{
    /// <summary>
    /// Transaction manager is used to manage the binar storage of transactions
    /// </summary>
    public class TransactionV1Manager
    {
        /// <summary>
        /// Map defining which codes are used for which type of transaction
        /// </summary>
        public static Dictionary<TransactionV1Type, Type> lookup;

        /// <summary>
        /// Helper map defining which code is used for witch transaction type
        /// </summary>
        private static Dictionary<Type, TransactionV1Type> reverseLookup;

        /// <summary>
        /// Retrieve the type of the speciefied transaction
        /// </summary>
        /// <param name="_transaction">Transaction object</param>
        /// <returns>Type</returns>
        public static TransactionV1Type GetTypeOfTransaction(TransactionV1 _transaction)
        {
            // The lookup uses the exact runtime type, so a subclass of a mapped class is not found
            // and yields Unknown.
            Type t = _transaction.GetType();
            if( reverseLookup.ContainsKey( t ) )
            {
                return reverseLookup[t];
            }

            // Unknown is returned for any class missing from the map, which is the same value
            // Serialize treats as a failure.
            return TransactionV1Type.Unknown;
        }

        /// <summary>
        /// Retrieve the transaction class for a given transaction type id
        /// </summary>
        /// <param name="_code">Transaction type id</param>
        /// <returns>Transaction class</returns>
        public static Type GetType(TransactionV1Type _code )
        {
            // Returns null for any code that has no entry, so callers must check the result before
            // using it as a class.
            if( lookup.ContainsKey( _code) )
            {
                return lookup[_code];
            }

            return null;
        }

        // Singleton
        private static TransactionV1Manager instance;
        /// <summary>
        /// The instance is created on first access and holds no state of its own, since both maps
        /// are static.
        /// </summary>
        public static TransactionV1Manager Instance
        {
            get
            {
                if( instance == null)
                {
                    instance = new TransactionV1Manager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Static constructor initializeing helper map
        /// </summary>
        static TransactionV1Manager()
        {
            // The codes here are what Serialize writes to storage, so moving a class to another
            // code would make stored entries come back as the wrong class. A duplicate code would
            // make the initializer throw while the type is being initialized.
            lookup = new Dictionary<TransactionV1Type, Type>()
                    {
						{ TransactionV1Type.KillLevelEnemy, typeof(KillLevelEnemyTransaction) },
                        { TransactionV1Type.UpgradeShipProperty, typeof(UpgradeShipPropertyTransaction) },
                        { TransactionV1Type.SetTutorial, typeof(SetTutorialTransaction) },
                        { TransactionV1Type.CompleteSector, typeof(CompleteSectorTransaction) },
                        { TransactionV1Type.InitGame, typeof(InitGameTransaction) },
                        { TransactionV1Type.UseRepairKit, typeof(UseRepairKitTransaction) },
                        { TransactionV1Type.CHEAT_FinishSector, typeof(CHEAT_FinishSectorTransaction) },
			            { TransactionV1Type.AssignTech, typeof(AssignTechTransaction) },
                        { TransactionV1Type.DailyReward, typeof(DailyRewardTransaction) },
                        { TransactionV1Type.CHEAT_SetCrystals, typeof(CHEAT_SetCrystalsTransaction) },
                        { TransactionV1Type.CHEAT_SetCredits, typeof(CHEAT_SetCreditsTransaction) },
                        { TransactionV1Type.CHEAT_SetDarkMatter, typeof(CHEAT_SetDarkMatterTransaction) },
                        { TransactionV1Type.BuyShopBundle, typeof(BuyShopBundleTransaction) },
                        { TransactionV1Type.SelectShipPart, typeof(SelectShipPartTransaction) },
                        { TransactionV1Type.MarkShipPart, typeof(MarkShipPartTransaction) },
                        { TransactionV1Type.MarkTech, typeof(MarkTechTransaction) },
                        { TransactionV1Type.PremiumPurchase, typeof(PremiumPurchaseTransaction) },
                        { TransactionV1Type.OfflineProgression, typeof(OfflineProgressionTransaction) },
                        { TransactionV1Type.Suspend, typeof(SuspendTransaction) },
                        { TransactionV1Type.ObjectiveReward, typeof(ObjectiveRewardTransaction) },
                        { TransactionV1Type.UseTech, typeof(UseTechTransaction) },
                        { TransactionV1Type.OpenChest, typeof(OpenChestTransaction) },
                        { TransactionV1Type.UseBooster, typeof(UseBoosterTransaction) },
                        { TransactionV1Type.DimensionJump, typeof(DimensionJumpTransaction) },
                        { TransactionV1Type.BuyDarkMatterUpgrade, typeof(BuyDarkMatterUpgradeTransaction) },
                        { TransactionV1Type.CHEAT_SetItems, typeof(CHEAT_SetItemsTransaction) },
                        { TransactionV1Type.FreeCrystalsAdViewed, typeof(FreeCrystalsAdViewedTransaction) },
                        { TransactionV1Type.MigrateWallet, typeof(MigrateWalletTransaction) },
                        { TransactionV1Type.MigrateTutorial, typeof(MigrateTutorialTransaction) },
                        { TransactionV1Type.MigrateProgress, typeof(MigrateProgressTransaction) },
                        { TransactionV1Type.MigrateShip, typeof(MigrateShipTransaction) },
                        { TransactionV1Type.CHEAT_SetShipConfig, typeof(CHEAT_SetShipConfigTransaction) },
                        { TransactionV1Type.MigrateDailyRaffle, typeof(MigrateDailyRaffleTransaction) },
                        { TransactionV1Type.MigrateContext, typeof(MigrateContextTransaction) },
                        { TransactionV1Type.Rating, typeof(RatingTransaction) },
                        { TransactionV1Type.UseDoubleCreditsItem, typeof(UseDoubleCreditsItemTransaction) },
                        { TransactionV1Type.BossFailed, typeof(BossFailedTransaction) },
                        { TransactionV1Type.UseDoubleMGDamageItem, typeof(UseDoubleMGDamageItemTransaction) },
                        { TransactionV1Type.TakeAchievement, typeof(TakeAchievementTransaction) },
                        { TransactionV1Type.MarkAchievement, typeof(MarkAchievementTransaction) },
                        { TransactionV1Type.DevMsg, typeof(DevMsgTransaction) },
                        { TransactionV1Type.MigrateDevMsg, typeof(MigrateDevMsgTransaction) },
                        { TransactionV1Type.MigrateBoosts, typeof(MigrateBoostsTransaction) },
                        { TransactionV1Type.UseHyperDrive, typeof(UseHyperDriveTransaction) },
                        { TransactionV1Type.UseBountyRush, typeof(UseBountyRushTransaction) },
                        { TransactionV1Type.ReduceBountyRush, typeof(ReduceBountyRushTransaction) },
                        { TransactionV1Type.SetSettings, typeof(SetSettingsTransaction) },
                        { TransactionV1Type.MigrateSettings, typeof(MigrateSettingsTransaction) },
                        { TransactionV1Type.ViewBroadcast, typeof(ViewBroadcastTransaction) },
                        { TransactionV1Type.MarkPromoPopup, typeof(MarkPromoPopupTransaction) },
                        { TransactionV1Type.ActivatePromo, typeof(ActivatePromoTransaction) },
                        { TransactionV1Type.DeactivatePromo, typeof(DeactivatePromoTransaction) },
                        { TransactionV1Type.OneTimeReward, typeof(OneTimeRewardTransaction) },
                        { TransactionV1Type.SetCurrentChest, typeof(SetCurrentChestTransaction) },
                        { TransactionV1Type.SetPlayerName, typeof(SetPlayerNameTransaction) },
                        { TransactionV1Type.ScrapConverter, typeof(ScrapConverterTransaction) },
                        { TransactionV1Type.PremiumPurchase_v2, typeof(PremiumPurchaseTransaction_v2) },
                        { TransactionV1Type.Session, typeof(SessionTransaction) },
                        { TransactionV1Type.CompleteSector_v2, typeof(CompleteSectorTransaction_v2) },
                        { TransactionV1Type.TakeEventReward, typeof(TakeEventRewardTransaction) },
                        { TransactionV1Type.Suspend_v2, typeof(SuspendTransaction_v2) },
                        { TransactionV1Type.OfflineProgression_v2, typeof(OfflineProgressionTransaction_v2) },
                        { TransactionV1Type.DevMsg_v2, typeof(DevMsgTransaction_v2) },
                        { TransactionV1Type.PremiumPurchase_v3, typeof(PremiumPurchaseTransaction_v3) },
                        { TransactionV1Type.WheelOfFortune, typeof(WheelOfFortuneTransaction) },
                        { TransactionV1Type.InitGame_v2, typeof(InitGameTransaction_v2) },
                        { TransactionV1Type.InviteFriend, typeof(InviteFriendTransaction) },
                        { TransactionV1Type.MQFriendsMgmtInvite, typeof(MQFriendsMgmtInviteTransaction) },
                        { TransactionV1Type.AcceptFriendInvite, typeof(AcceptFriendInviteTransaction) },
                        { TransactionV1Type.DenyFriendInvite, typeof(DenyFriendInviteTransaction) },
                        { TransactionV1Type.MQFriendsMgmtInviteAccepted, typeof(MQFriendsMgmtInviteAcceptedTransaction) },
                        { TransactionV1Type.MQFriendsMgmtInviteDenied, typeof(MQFriendsMgmtInviteDeniedTransaction) },
                        { TransactionV1Type.AbortFriendInvite, typeof(AbortFriendInviteTransaction) },
                        { TransactionV1Type.MQFriendsMgmtInviteAborted, typeof(MQFriendsMgmtInviteAbortedTransaction) },
                        { TransactionV1Type.CancelFriendship, typeof(CancelFriendshipTransaction) },
                        { TransactionV1Type.MQFriendsMgmtFriendshipCanceled, typeof(MQFriendsMgmtFriendshipCanceledTransaction) },
                        { TransactionV1Type.SendFriendGift, typeof(SendFriendGiftTransaction) },
                        { TransactionV1Type.TakeFriendGift, typeof(TakeFriendGiftTransaction) },
                        { TransactionV1Type.RemoveExpiredMQMessages, typeof(RemoveExpiredMQMessagesTransaction) },
                        { TransactionV1Type.AcceptFriendInvite_v2, typeof(AcceptFriendInviteTransaction_v2) },
                        { TransactionV1Type.DenyFriendInvite_v2, typeof(DenyFriendInviteTransaction_v2) },
                        { TransactionV1Type.CacheSuggestedFriends, typeof(CacheSuggestedFriendsTransaction) },
                        { TransactionV1Type.TakeEventReward_v2, typeof(TakeEventRewardTransaction_v2) },
                        { TransactionV1Type.EventBossDestroyed, typeof(EventBossDestroyedTransaction) },
                        { TransactionV1Type.EventBossDamage, typeof(EventBossDamageTransaction) },
                        { TransactionV1Type.RefillEnergy, typeof(RefillEnergyTransaction) },
                        { TransactionV1Type.ResetEventProgress, typeof(ResetEventProgressTransaction ) },
                        { TransactionV1Type.OpenChest_v2, typeof(OpenChestTransaction_v2) },
                        { TransactionV1Type.EventBossDestroyed_v2, typeof(EventBossDestroyedTransaction_v2) },
                        { TransactionV1Type.CHEAT_ResetEventProgress, typeof(CHEAT_ResetEventProgressTransaction) },
                        { TransactionV1Type.PremiumPurchase_v4, typeof(PremiumPurchaseTransaction_v4) },
                        { TransactionV1Type.DevMsg_v3, typeof(DevMsgTransaction_v3) },
                        { TransactionV1Type.EventBossDestroyed_v3, typeof(EventBossDestroyedTransaction_v3) },
                        { TransactionV1Type.TechtreeUpgrade, typeof(TechtreeUpgradeTransaction) },
                        { TransactionV1Type.OpenEventMapChestTransaction, typeof(OpenEventMapChestTransaction) },
                        { TransactionV1Type.EventBossDestroyed_v4, typeof(EventBossDestroyedTransaction_v4) },
                        { TransactionV1Type.BuyMineralChest, typeof(BuyMineralChestTransaction) },
                        { TransactionV1Type.StartResearch, typeof(StartResearchTransaction) },
                        { TransactionV1Type.ClaimResearch, typeof(ClaimResearchTransaction) },
                        { TransactionV1Type.SpeedupResearch, typeof(SpeedupResearchTransaction) },
                        { TransactionV1Type.PremiumPurchase_v5, typeof(PremiumPurchaseTransaction_v5) },
                        { TransactionV1Type.BuyMineralChest_v2, typeof(BuyMineralChestTransaction_v2) },
                        { TransactionV1Type.TrackAdId, typeof(TrackAdIdTransaction) },
                        { TransactionV1Type.InitGame_v3, typeof(InitGameTransaction_v3) },
                        { TransactionV1Type.ItemConverter, typeof(ItemConverterTransaction) },
                        { TransactionV1Type.AcceptDSGVO, typeof(AcceptDSGVOTransaction) },
                        { TransactionV1Type.CustomTracking, typeof(CustomTrackingTransaction) },
                        { TransactionV1Type.EventBossDestroyed_v5, typeof(EventBossDestroyedTransaction_v5) },
                        { TransactionV1Type.UserBehaviour, typeof(UserBehaviourTransaction) },
					};

            // The reverse map is built from lookup so the two can never disagree. Add throws if
            // two codes name the same class, so each class may appear only once above.
            reverseLookup = new Dictionary<Type, TransactionV1Type>(); // Create reverse lookup
            reverseLookup.Clear();
            foreach (var item in lookup)
            {
                // Swaps key and value, turning code → class into class → code.
                reverseLookup.Add(item.Value, item.Key);
            }
        }

        /// <summary>
        /// Private constructor
        /// </summary>
		private TransactionV1Manager()
		{
        }

        /// <summary>
        /// Serialize a transaction to a given stream
        /// </summary>
        /// <param name="_stream">Stream to append serialized data to</param>
        /// <param name="_transaction">Transaction object</param>
        /// <returns>true in success - false otherwise</returns>
        public bool Serialize(MemoryStream _stream, TransactionV1 _transaction)
        {
            // Uses the exact runtime class, as in GetTypeOfTransaction, so only classes listed in
            // lookup can be written.
            Type theType = _transaction.GetType();
            TransactionV1Type theCode = TransactionV1Type.Unknown;
            if (reverseLookup.ContainsKey(theType))
            {
                theCode = reverseLookup[theType];
            }

            // An unmapped class writes nothing to the stream and returns false, so the stream is
            // left as it was.
            if (theCode == TransactionV1Type.Unknown)
            {
                Debug.LogError("Cannot serialize unknown transaction of type: " + _transaction.GetType());
                return false;
            }

            // The code is written as a 4-byte Int32 in the machine's byte order. For example, a
            // code whose value is 5 becomes 05 00 00 00 on a little-endian machine, and
            // Deserialize reads the same four bytes back.
            byte[] idData = BitConverter.GetBytes((Int32)theCode);
            _stream.Write(idData, 0, idData.Length);

            // The DataStream wraps the same MemoryStream, so the transaction's fields follow the
            // code directly at the current position.
            DataStream stream = new DataStream(_stream);
            _transaction.Serialize(stream);
            return true;
        }

        /// <summary>
        /// Deserialze a transaction from a given stream
        /// </summary>
        /// <param name="_stream">Stream to read data from</param>
        /// <returns>Deserialized transaction - null if the type id is unknown</returns>
        public TransactionV1 Deserialize(MemoryStream _stream)
        {
            // The stream must be positioned at the start of an entry written by Serialize, because
            // the first four bytes are taken as the type code.
            byte[] idData = new byte[4];
            _stream.Read(idData, 0, 4);
            TransactionV1Type typeId = (TransactionV1Type)BitConverter.ToInt32(idData, 0);

            if( lookup.ContainsKey( typeId ) )
            {
                // Activator needs a public parameterless constructor on every mapped class; the
                // new object's fields are then filled in by its own Deserialize.
                TransactionV1 t = (TransactionV1)Activator.CreateInstance(lookup[typeId]);
                DataStream dataStream = new DataStream(_stream);
                t.Deserialize(dataStream);
                return t;
            }

            // For an unknown code the four id bytes have already been consumed, and the caller
            // receives null instead of a transaction.
            Debug.LogError("Unknown transaction type id: " + typeId);

            return null;
        }

        /// <summary>
        /// Compare two byte arrays
        /// </summary>
        /// <param name="_a">Byte array A</param>
        /// <param name="_b">Byte array B</param>
        /// <returns>true of equal</returns>
        private bool compareByteArray(byte[] _a, byte[] _b)
        {
            // Arrays of different length are unequal; otherwise the bytes are compared one by one
            // and the first mismatch returns false.
            if (_a.Length != _b.Length)
            {
                return false;
            }

            for (int i = 0; i < _a.Length; i++)
            {
                if (_a[i] != _b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Verify a single transaction
        /// </summary>
        /// <param name="_file">Stream object to scan in</param>
        /// <returns>
        /// the transaction if this is a valid transaction entry
        /// null if this data does not refer to a valid transaction entry
        /// </returns>
        public TransactionV1 VerifyTransactionV1Entry(FileStream _file)
        {
            // Read Transaqction Size
            byte[] sizeData = new byte[4];
            // An entry is laid out as a 4-byte size, then that many payload bytes, then a 16-byte
            // MD5 of the payload. A short read at any step returns null.
            if(_file.Read(sizeData, 0, 4) != 4)
            {
                return null;
            }

            // The size is rejected if it is negative or larger than the bytes left in the file,
            // which happens before any buffer is allocated. For example, with a length of 100 and
            // a position of 4, a size of 97 exceeds the 96 remaining bytes and is refused.
            int size = BitConverter.ToInt32(sizeData, 0);
            if (size < 0 || size > _file.Length - _file.Position)
            {
                return null;
            }

            // The payload holds the 4-byte type code followed by the transaction's own fields, in
            // the form Serialize produces.
            byte[] data = new byte[size];
            if(_file.Read(data, 0, size) != size)
            {
                return null;
            }

            // 16 bytes is the length of an MD5 digest.
            byte[] hash = new byte[16];
            if(_file.Read(hash, 0, 16) != 16)
            {
                return null;
            }

            // The digest covers only the payload and not the size prefix.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] computedHash = md5.ComputeHash(data);
            // A digest mismatch returns null before any deserialization is attempted.
            if(!compareByteArray(hash, computedHash))
            {
                return null;
            }

            // The payload gets its own MemoryStream, so Deserialize starts at its first byte. The
            // file is now positioned after the digest, ready for the next entry. The result can
            // still be null if the hash matches but the type code is unknown.
            TransactionV1 t = Deserialize(new System.IO.MemoryStream(data));
            return t;
        }

    }
}
