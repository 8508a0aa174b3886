using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.FileIO;

using Eto.Forms;

using Core.Data;

namespace Core.Entity
{
  /// <summary>
  /// Ensures Document Entity references
  /// </summary>
  public class ModelEntityTable : Dictionary<string, ModelEntity>
  {
    /// <summary>
    /// MAJOR and MINOR are written as the chunk version; ReadDocument only reads a chunk whose
    /// version matches both exactly, so changing either makes older files load nothing.
    /// </summary>
    private const int MAJOR = 1;
    private const int MINOR = 0;

    /// <summary>
    /// Get the Active Document Entity
    /// </summary>
    public ModelEntity CurrentModelEntity
    {
      get
      {
        // This returns the first stored entry and throws on an empty table, so callers rely on
        // Init or New having added a default entity.
        return this.First().Value;
      }
    }

    // Make the instance available statically.
    public static ModelEntityTable Instance { get; private set; } = Init();

    /// <summary>
    /// Constructor when Document is created
    /// </summary>
    public static ModelEntityTable Init()
    {
      try
      {
        var allEntities = new ModelEntityTable();
        var modelEntity = new ModelEntity(null);
        // The table has no entities until the default one is added here, and CurrentModelEntity
        // needs at least one.
        modelEntity.AddToDocument(allEntities);
        return allEntities;
      }
      catch (Exception err)
      {
        MessageBox.Show(err.Message, MessageBoxType.Information);

        // The message box only reports the error, and the rethrow still fails the static
        // initialisation of Instance.
        throw;
      }
    }

    /// <summary>
    /// Override of Rhino File > New, clears all entities and creates new default
    /// </summary>
    public void New()
    {
      // Clear all entities from the document
      this.Clear();

      // Create new default entity
      var doc = new ModelEntity(null);
      // Clearing first and then adding again keeps the table non-empty after a New.
      doc.AddToDocument(this);
    }

    /// <summary>
    /// Stores file information in open file
    /// </summary>
    public bool WriteDocument(BinaryArchiveWriter archive)
    {
      bool rc = false;
      if (archive != null)
      {
        try
        {
          // The layout is version, count, then one name and entity pair per entry, and
          // ReadDocument must read in this same order.
          archive.Write3dmChunkVersion(MAJOR, MINOR);


          // Write how many entities are stored in the table
          archive.WriteInt(this.Count);

          // iterate through all entities and write each one to archive
          for (int i = 0; i < this.Count; i++)
          {
            // get current key value pair
            var currentKVP = this.ElementAt(i);

            // write entity name
            archive.WriteString(currentKVP.Key);

            // Write each entity object to archive
            currentKVP.Value.WriteToArchive(archive);
          }

          // This returns the archive error flag, so true means the write failed, not that it
          // succeeded.
          rc = archive.WriteErrorOccured;
        }
        catch (Exception)
        {
          throw;
        }
      }

      return rc;
    }

    /// <summary>
    /// Read information from archive
    /// </summary>
    public bool ReadDocument(BinaryArchiveReader archive)
    {
      bool rc = false;
      if (archive != null)
      {
        try
        {
          archive.Read3dmChunkVersion(out int chunkMajor, out int chunkMinor);

          // On a version mismatch nothing is read and the method returns false.
          if ((chunkMajor == MAJOR) && (chunkMinor == MINOR))
          {
            // Get count of entities from archive
            var count = archive.ReadInt();

            // Read each entity and add to current table
            for (int i = 0; i < count; i++)
            {
              // Read entity name
              var name = archive.ReadString();

              // read entity object
              var entity = new ModelEntity(null);

              // An entity that fails to read is skipped, but its name has already been consumed,
              // so the entries after it stay in step. A duplicate name makes Add throw.
              if (entity.ReadArchive(archive))
              {
                // Add to current table
                this.Add(name, entity);
              }
            }

            // As in WriteDocument, true means a read error occurred.
            rc = archive.ReadErrorOccured;
          }
        }
        catch (Exception)
        {
          throw;
        }
      }

      return rc;
    }
  }
}
