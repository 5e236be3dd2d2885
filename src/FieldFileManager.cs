/*
 * Splices an AKAO byte block into a field file held in memory and rewrites the header so its
 * stored offsets still point at the right data. The constructor loads the whole file.
 * RefreshVariables decodes the header counts and offset tables from it. InsertAKAOInFieldFile
 * copies unchanged byte ranges with InsertIntoList, writes adjusted values with UpdateTheList,
 * then appends the AKAO block and everything from the second section onward. Both helpers append
 * to the shared UpdateList, so the order of calls sets the output layout.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Solvovio
{
    internal class FieldFileManager
    {
        private const byte Offset_2ndSectionOffset = 10;
        private const byte Offset_1stSectionLength = 42;
        private const byte Offset_nEntities = 48;
        private const byte Offset_wStringOffset = 50;
        private const byte Offset_nAkaoOffsets = 52;
        private const byte Offset_zEntitiesStart = 78;
        private const byte Offset_nModels = 49;

        /// <summary>
        /// This is how much the first section grows when the AKAO table gains one 4-byte entry, so
        /// offsets stored past that table shift by this amount.
        /// </summary>
        private const byte ADD = 4;
        private const byte Offset_1stSECTION_START = 46;

        private uint firstSectionLength;
        private byte numberOfEntities;
        private ushort stringOffset;
        private ushort numberOfAkaoOffsets;

        private int akaoOffsetsStart;
        private int entityOffsetsStart;

        private uint[] akaoOffsets;
        private ushort[] entityOffsets;
        private uint[] sectionOffsets;
        private uint secondSectionOffset;

        private List<byte> UpdateList;
        private List<byte> End;

        private byte[] FileToUpdate;

        private string filePath;

        public FieldFileManager(string path) {
            this.FileToUpdate = File.ReadAllBytes(path);
            this.filePath = path;
        }

        public void RefreshVariables(bool loadEntity, bool loadAkao) {
            // Each read passes the field's start plus its width minus one, e.g. 13 for the 4-byte
            // field at 10 and 51 for the 2-byte field at 50.
            this.secondSectionOffset = OffsetManager.Swap_Bytes(this.FileToUpdate, 13, 4);
            this.firstSectionLength = OffsetManager.Swap_Bytes(this.FileToUpdate, Offset_1stSECTION_START - 1, 4);
            this.numberOfEntities = this.FileToUpdate[Offset_nEntities];
            this.stringOffset = (ushort)OffsetManager.Swap_Bytes(this.FileToUpdate, Offset_wStringOffset + 1, 2);
            this.numberOfAkaoOffsets = (ushort)OffsetManager.Swap_Bytes(this.FileToUpdate, Offset_nAkaoOffsets + 1, 2);

            // The AKAO table follows 8 bytes per entity from byte 78; e.g. 3 entities and 2 AKAO
            // offsets give starts of 102 and 110.
            this.akaoOffsetsStart = numberOfEntities * 8 + Offset_zEntitiesStart;
            this.entityOffsetsStart = this.akaoOffsetsStart + this.numberOfAkaoOffsets * 4;

            this.sectionOffsets = new uint[9];
            for (int i = 0; i < this.sectionOffsets.Length; i++) {
                // Reads nine 4-byte values covering bytes 10 to 45, one ending at each of indices
                // 13, 17 and so on up to 45.
                this.sectionOffsets[i] = OffsetManager.Swap_Bytes(this.FileToUpdate, 9 + 4 * (i + 1), 4);
            }

            if (loadAkao) {
                this.akaoOffsets = new uint[this.numberOfAkaoOffsets];
                for (short i = 0; i < this.numberOfAkaoOffsets; i++) {
                    this.akaoOffsets[i] = OffsetManager.Swap_Bytes(this.FileToUpdate, (this.akaoOffsetsStart - 1) + 4 * (i + 1), 4);
                }
            }

            if (loadEntity) {
                this.entityOffsets = new ushort[this.numberOfEntities * 32];
                for (int i = 0; i < this.numberOfEntities * 32; i++) {
                    this.entityOffsets[i] = (ushort)OffsetManager.Swap_Bytes(this.FileToUpdate, (this.entityOffsetsStart - 1) + 2 * (i + 1), 2);
                }
            }
        }

        /// <summary>
        /// Returns a new array and leaves FileToUpdate unchanged, so repeated calls each start from
        /// the bytes loaded at construction.
        /// </summary>
        public byte[] InsertAKAOInFieldFile(byte[] AKAOfile) {
            this.RefreshVariables(true, false);
            // Data after the first section moves by the AKAO length plus the new table entry, e.g.
            // a 200-byte block shifts it by 204.
            uint addition = (uint)AKAOfile.Length + ADD;
            this.akaoOffsets = new uint[this.numberOfAkaoOffsets + 1];

            this.stringOffset += ADD;

            // Gives the block's position counted from byte 46. With the second section at 1000,
            // the block starts at 1004 in the output and is stored as 958.
            uint akaoOffset = this.secondSectionOffset - Offset_1stSECTION_START + ADD;
            for (short i = 0; i < this.numberOfAkaoOffsets; i++) {
                this.akaoOffsets[i] = OffsetManager.Swap_Bytes(this.FileToUpdate, (this.akaoOffsetsStart - 1) + 4 * (i + 1), 4) + ADD;
            }
            this.akaoOffsets[this.numberOfAkaoOffsets] = akaoOffset;
            for (int i = 0; i < this.sectionOffsets.Length; i++) {
                this.sectionOffsets[i] += addition;
            }
            for (int i = 0; i < this.entityOffsets.Length; i++) {
                this.entityOffsets[i] += ADD;
            }

            this.End = new List<byte>();
            for (uint i = this.secondSectionOffset; i < this.FileToUpdate.Length; i++) {
                this.End.Add(this.FileToUpdate[i]);
            }

            this.UpdateList = new List<byte>();
            // Bytes 0 to 9 are copied, then the shifted section offsets replace bytes 10 to 45.
            this.InsertIntoList(0, Offset_2ndSectionOffset);
            foreach (uint offset in this.sectionOffsets) {
                this.UpdateTheList(offset, 4);
            }

            // Bytes 46 to 49 are copied as is. The count at 52 is written one higher, while
            // numberOfAkaoOffsets keeps its old value for the loops.
            this.InsertIntoList(Offset_1stSECTION_START, Offset_wStringOffset);
            this.UpdateTheList(this.stringOffset, 2);
            this.UpdateTheList(this.numberOfAkaoOffsets + 1u, 2);
            this.InsertIntoList(Offset_nAkaoOffsets + 2, (uint)this.akaoOffsetsStart);
            foreach (uint value in this.akaoOffsets) {
                this.UpdateTheList(value, 4);
            }
            foreach (ushort value in this.entityOffsets) {
                this.UpdateTheList(value, 2);
            }

            // Copies the rest of the first section, from past the 64-byte-per-entity table up to
            // the second section, ahead of the AKAO block and the saved tail.
            this.InsertIntoList((uint)this.entityOffsetsStart + numberOfEntities * 64u, this.secondSectionOffset);

            foreach (byte b in AKAOfile) {
                this.UpdateList.Add(b);
            }
            foreach (byte b in End) {
                this.UpdateList.Add(b);
            }
            return this.UpdateList.ToArray();
        }

        private void UpdateTheList(uint value, ushort bytes) {
            foreach (byte b in OffsetManager.Flip_Values(value, bytes)) {
                this.UpdateList.Add(b);
            }
        }

        /// <summary>
        /// Copies source bytes from start up to, but not including, stop.
        /// </summary>
        private void InsertIntoList(uint start, uint stop) {
            if (this.FileToUpdate == null
                || this.FileToUpdate.Length == 0) {
                throw new Exception("There is no file to update.");
            }
            for (uint i = start; i < stop; i++) {
                this.UpdateList.Add(this.FileToUpdate[i]);
            }
        }
    }
}
