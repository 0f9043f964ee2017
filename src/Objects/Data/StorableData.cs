/*
 * Base class for records stored as named, tab-separated text blocks ended by a DATA_END line.
 * Saving writes the name line, the subclass body and then the end marker. The reading constructor
 * begins at the reader's current line, so it does not look for the name line.
 */
using System;

namespace SpaceSalvagerBeta.Objects.Data
{
    public abstract class StorableData
    {
        protected abstract void Load(string[] line, System.IO.StreamReader reader);
        protected abstract void Save(System.IO.StreamWriter writer);

        public abstract string GetDataName();

        public StorableData(System.IO.StreamReader reader)
        {
            string str = string.Empty;
            // Reading stops at the end marker or the end of the stream. Load gets the reader as
            // well, so it can read more lines itself and move this loop forward.
            while((str = reader.ReadLine()) != null && str != GetDataEnd())
            {
                try
                {
                    // A line that Load throws on is skipped, and the remaining lines are still
                    // read.
                    Load(str.Split('\t'), reader);
                }
                catch
                {
                    
                }
            }
        }
        public StorableData()
        {
        }
        public void GetSaveData(System.IO.StreamWriter writer)
        {
            try
            {
                writer.WriteLine(GetDataName());
                Save(writer);
                writer.WriteLine(GetDataEnd());
            }
            catch
            {
                // A record that cannot be written fails the save rather than leaving it cut short.
                throw;
            }
        }
        private string GetDataEnd()
        {
            return "DATA_END";
        }
    }
}
