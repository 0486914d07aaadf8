/*
 * Creates log entries from a map of event id to template and applies the caller's policy for
 * unknown ids. It stamps each entry with its event id, machine name, login user and program
 * details.
 */
using System.Collections.Generic;
using PelsaRex.LibX.Core.Resources;

namespace PelsaRex.LibX.Core.Logging;

public class BizLogEntryCreator : IBizLogEntryCreator
{
    private readonly Dictionary<int, BizLogEntryCreateInfo> CreateInfos;

    public BizLogEntryCreator(Dictionary<int, BizLogEntryCreateInfo> createInfos)
    {
        CreateInfos = createInfos;
    }

    BizLogEntry? IBizLogEntryCreator.CreateLogEntry(int eventId, MissingEventIdAction missingAction)
    {
        BizLogEntryCreateInfo? info = null;

        try
        {
            info = CreateInfos[eventId];
        }
        catch (KeyNotFoundException)
        {
        }

        if (info == null)
        {
            // Any action other than these two falls through and yields a blank entry with default
            // values.
            switch (missingAction)
            {
                case MissingEventIdAction.ReturnNull:
                    return null;

                case MissingEventIdAction.ThrowException:
                    throw new System.ArgumentException(Strings.BizEventIdNotExist.NamedFormat(new { eventId }));
            }
        }

        BizLogEntry entry = info == null ? new BizLogEntry() : BizLogEntry.NewEntry(info);
        entry.EventId = eventId;
        entry.MachineName = LoggingContext.Default?.MachineName;

        // The wrapper writes straight into the entry's dictionary, so the synced values stay on
        // the entry.
        var properties = new BizLogEntryProperties(entry.ExtendedProperties);
        properties.SyncLoginUser();
        properties.SyncProgram();

        return entry;
    }
}
