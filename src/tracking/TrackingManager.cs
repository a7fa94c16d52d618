/*
 * Appends tracking events as JSON lines to files under Application.persistentDataPath and later
 * hands them back in batches. TrackEvent stamps each event with header fields and the next
 * sequence number. persistTrackingEvent then writes "seq:json" to the newest file, starting a new
 * file once the current one holds 100 entries. GetQueuedEvents reads files in list order and
 * returns payloads whose sequence exceeds lastAckSeq. It deletes files that hold no such line.
 * SetAckSequenceNumber moves that boundary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using aldetor.statistics;
using aldetor.savegame;

namespace aldetor.tracking
{
    public class TrackingManager
    {
        /// <summary>
        /// Snapshot type holding the file list and the last acknowledged sequence number, reporting
        /// version 1.
        /// </summary>
        [Serializable]
        public class SaveData_v01 : ISaveGameData {

            public override int Version { get { return 1; } }
            public List<string> files;
            public int lastAckSeq;
        }

        private static TrackingManager instance;
        public static TrackingManager Instance {
            get {
                if (instance == null) {
                    instance = new TrackingManager();
                }

                return instance;
            }
        }
                
        /// <summary>
        /// Line count of the newest file. When it reaches 100, ensureFileName starts a new file.
        /// </summary>
        private int lastFielEntryCount = 0;        
        private List<string> files = new List<string>();
        /// <summary>
        /// Next number TrackEvent hands out, incremented once per event.
        /// </summary>
        private int sequenceNumber = 1;
        private string abGroup;
        /// <summary>
        /// Lines whose sequence number is at or below this value are skipped by GetQueuedEvents and
        /// count toward deleting their file.
        /// </summary>
        private int lastAckSeq;
        private string installVersion = "N/A";
        private string environment = "N/A";
        
        private TrackingManager() {
            restoreState();
        }

        private void saveState() {
            
        }

        /// <summary>
        /// Walks the list backwards so that RemoveAt does not shift entries not yet visited. Any
        /// file that fails to open for any reason is dropped from the list. State is saved only
        /// when something was removed.
        /// </summary>
        private void ensureFileConsistency() {
            bool deletedFiles = false;
            if (files.Count > 0) {
                for (int i = files.Count - 1; i >= 0; i--) {
                    try {
                        FileStream strm = File.OpenRead(Application.persistentDataPath + "/" + files[i]);
                        strm.Close();
                    } catch(Exception) {
                        files.RemoveAt(i);
                        deletedFiles = true;
                    }
                }
            }

            if (deletedFiles) {
                saveState();
            }
        }

        /// <summary>
        /// Recovers the counters from the newest file. Every line counts toward the entry count,
        /// and the highest parsed prefix sets the next sequence number. Example: lines "41:..." and
        /// "42:..." give a count of 2 and a next number of 43. With lastAckSeq at 50, the final
        /// check raises it to 51, so new events are not treated as already acknowledged.
        /// </summary>
        private void rebuildCachedData() {
            lastFielEntryCount = 0;
            sequenceNumber = 1;

            // A read error is swallowed and keeps whatever counts were reached before it.
            try {
                if (files.Count > 0) {
                    string fileName = files[files.Count - 1];
                    FileStream strm = File.OpenRead(Application.persistentDataPath + "/" + fileName);
                    StreamReader rdr = new StreamReader(strm);

                    string line;
                    int lastSeq = -1;
                    while ((line = rdr.ReadLine()) != null) {
                        lastFielEntryCount += 1;
                        int seporatorIndex = line.IndexOf(":");
                        if (seporatorIndex > 0) {
                            int seq = 0;
                            if (Int32.TryParse(line.Substring(0, seporatorIndex), out seq)) {
                                if (seq >= sequenceNumber) {
                                    sequenceNumber = seq + 1;
                                }

                                if (seq > lastSeq) {
                                    lastSeq = seq;
                                }
                            }
                        }
                    }

                    strm.Close();
                }
            } catch (Exception) {

            }

            if (sequenceNumber <= lastAckSeq) {
                sequenceNumber = lastAckSeq + 1;
            }
        }

        private void restoreState() {
            
        }

        public void SetAckSequenceNumber(int _seq) {
            lastAckSeq = _seq;
            saveState();
        }

        public void SetABGroup(string _abGroup) {
            abGroup = _abGroup;
        }

        public void SetInstallVersion(string _installVersion) {
            // Null or empty input keeps the previous value, which starts as "N/A"; SetEnvironment
            // below follows the same rule.
            if (_installVersion != null && _installVersion.Equals(string.Empty) == false) {
                installVersion = _installVersion;
            }
        }

        public void SetEnvironment(string _environment) {
            if(string.IsNullOrEmpty(_environment) == false) {
                environment = _environment;
            }            
        }

        /// <summary>
        /// The sequence number is taken before the write, so it is used up even if persisting
        /// fails. ts is the UTC clock passed through DateTimeUtil.ToUnixtime. Fields p and ip are
        /// not set here.
        /// </summary>
        public void TrackEvent<T>(string _event, T _payload) {
            BasicTrackingEvent<T> ev = new BasicTrackingEvent<T>();
            ev.ev = _event;
            ev.env = environment;
            ev.ab = abGroup;
            ev.ts = util.DateTimeUtil.ToUnixtime(DateTime.UtcNow);
            ev.seq = sequenceNumber++;
            ev.v = Application.version;
            ev.iv = installVersion;
            ev.data = _payload;
            persistTrackingEvent(ev);
        }

        private void ensureFileName() {
            // A new file starts when none exists or the current one holds 100 entries. The GUID
            // keeps names distinct, and appending to the list keeps it in creation order.
            if (files.Count == 0 || lastFielEntryCount >= 100) {
                string filename = "TRA_" + System.Guid.NewGuid().ToString() + ".dat";
                files.Add(filename);
                lastFielEntryCount = 0;
                saveState();
            }
        }

        /// <summary>
        /// Each line is "seq:json", the prefix format that rebuildCachedData and GetQueuedEvents
        /// parse. Any IO or serialization error is swallowed, so that event is lost and the entry
        /// count does not rise.
        /// </summary>
        private void persistTrackingEvent<T>(BasicTrackingEvent<T> _event) {
            ensureFileName();
            try {
                string fileName = files[files.Count - 1];
                string serializedEvent = JsonUtility.ToJson(_event);

                // FileMode.Append creates the file when it is missing and writes at its end.
                FileStream strm = File.Open(string.Concat(Application.persistentDataPath, "/", fileName), FileMode.Append);
                StreamWriter wtr = new StreamWriter(strm);

                wtr.WriteLine(_event.seq + ":" + serializedEvent);
                wtr.Flush();
                strm.Close();

                lastFielEntryCount += 1;
            } catch(Exception) {
                
            }
        }

        /// <summary>
        /// Collects up to _count payloads, oldest file first. Reading does not move lastAckSeq, so
        /// the same events come back on every call until SetAckSequenceNumber is raised past them.
        /// </summary>
        public List<string> GetQueuedEvents(int _count) {
            List<string> events = new List<string>();
            if (files.Count > 0) {
                List<string> removeFiles = new List<string>();
                for(int i = 0; i < files.Count; i++) {
                    string fileName = files[i];
                    // There is no try block here, so a file that cannot be opened throws out of
                    // GetQueuedEvents.
                    FileStream strm = File.OpenRead(Application.persistentDataPath + "/" + fileName);
                    StreamReader rdr = new StreamReader(strm);

                    string line;
                    bool isEmptyFile = true;
                    while((line = rdr.ReadLine()) != null) {
                        int seporatorIndex = line.IndexOf(":");
                        if (seporatorIndex > 0) {
                            int seq = 0;
                            // Strips the "seq:" prefix and ignores lines with an unparsable prefix
                            // or an already acknowledged number. Example: with lastAckSeq at 5,
                            // "5:{...}" is skipped and "6:{...}" yields "{...}".
                            if (Int32.TryParse(line.Substring(0, seporatorIndex), out seq) && seq > lastAckSeq && line.Length > seporatorIndex) {
                                events.Add(line.Substring(seporatorIndex + 1));
                                isEmptyFile = false;
                                // Stopping mid-file happens only right after a line was taken, so
                                // a partly read file is never marked empty.
                                if (events.Count >= _count)
                                    break;
                            }
                        }
                    }

                    strm.Close();

                    // A file whose lines are all acknowledged or unparsable counts as empty and is
                    // deleted.
                    if (isEmptyFile) {
                        removeFiles.Add(fileName);
                    }

                    if (events.Count >= _count)
                        break;
                }       
                    
                // Deletion happens after the scan, so files is not changed while it is being
                // indexed.
                for(int i = 0; i < removeFiles.Count; i++) {                                        
                    string fileName = removeFiles[i];
                    File.Delete(Application.persistentDataPath + "/" + fileName);
                    files.Remove(fileName);
                }

                saveState();
            }

            return events;
        }
    }
}
