/*
 * Base types for save data, each reporting a Version. V2 adds play time and optional meta data.
 * SaveGameDataV3 stands alone, and SaveGameV3Container carries its play time, timestamp and hash
 * beside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.savegame{
    [Serializable()]
    public abstract class ISaveGameData{
        private DateTime saveGameTimestamp;
        public abstract int Version { get; }
        
        public void SetSaveGameTimestamp(DateTime _timestamp){
            saveGameTimestamp = _timestamp;
        }

        public DateTime GetSaveGameTimestamp(){
            return saveGameTimestamp;
        }
    }

    [Serializable()]
    public abstract class ISaveGameDataV2 : ISaveGameData{
        public long playTime;
        public void SetPlayTime(long _playTime){
            playTime = _playTime;
        }
        public long PlayTime{
            get{
                return playTime;
            }
        }

        /// <summary>
        /// Returns null by default; subclasses may return key-value meta data.
        /// </summary>
        public virtual Dictionary<string, string> GetMeta(){
            return null;
        }
    }

    [Serializable()]
    public abstract class SaveGameDataV3 {
        public abstract int Version { get; }

        public virtual Dictionary<string, string> GetMeta(){
            return null;
        }
    }


    [Serializable()]
    public class SaveGameV3Container{
        public SaveGameDataV3 Data;
        public long PlayTime;
        public DateTime Timestamp;
        public string Hash;
    }
}
