/*
 * Holds Record items as a list that can start empty, with one record or with a sequence, and
 * serializes itself to JSON.
 */
using System.Collections.Generic;
using DallaRia.Common.Serialization;

namespace DallaRia.IoT.Records
{
  public sealed class RecordList : List<Record>
  {
    public RecordList()
    {
    }

    public RecordList(Record record)
    {
      Add(record);
    }

    public RecordList(IEnumerable<Record> records)
    {
      // AddRange throws ArgumentNullException when records is null.
      AddRange(records);
    }

    public string ToJson(bool pretty = false)
    {
      return JsonHelper.ToJson(this, pretty, null);
    }
  }
}
