using System;
using GaldaVio;
using GaldaVio.Common;

namespace GaldaVio.Db;

/// <summary>
///     Event descriptive data.
/// </summary>
public sealed class DbEvent
{
    /// <summary>
    ///     Id of the event.
    /// </summary>
    public int IdEvent { get; set; }

    /// <summary>
    ///     Id of the country to which this event belongs.
    /// </summary>
    public int IdCountry { get; set; }

    /// <summary>
    ///     Event identification in any external database.
    /// </summary>
    public string EventForeignId { get; set; }

    /// <summary>
    ///     Event name.
    /// </summary>
    public string EventName { get; set; }

    /// <summary>
    ///     Event beginning date.
    /// </summary>
    public DateTime EventBegin { get; set; }

    /// <summary>
    ///     Event ending date.
    /// </summary>
    public DateTime EventEnd { get; set; }

    /// <summary>
    ///     Discipline / sport / event kind
    /// </summary>
    public string EventDiscipline { get; set; }

    /// <summary>
    ///     Type of event - scope / importance.
    /// </summary>
    public string EventForm { get; set; }

    /// <summary>
    ///     Organisator name.
    /// </summary>
    public string EventOrganiser { get; set; }

    /// <summary>
    ///     URL of event invitation / specification.
    /// </summary>
    public string EventPicture { get; set; }

    /// <summary>
    ///     URL of event web site.
    /// </summary>
    public string EventUrl { get; set; }

    /// <summary>
    ///     Event venue.
    /// </summary>
    public string EventLocation { get; set; }

    /// <summary>
    ///     Date and time of last event record modification in local database.
    /// </summary>
    public string LastModification { get; set; }

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    public DbEvent()
    {
        // The default event spans the whole current calendar year, e.g. 1 January to 31 December
        // of the year the object is created.
        EventBegin = new DateTime(DateTime.Now.Year, 1, 1);
        EventEnd = new DateTime(DateTime.Now.Year, 12, 31);
    }

    /// <summary>
    ///     Copy constructor.
    /// </summary>
    /// <param name="item">Source object to be copied.</param>
    public DbEvent(DbEvent item)
    {
        // Every property is copied one by one; any property added to the class must also be added
        // here, or copies will silently lose it.
        IdEvent = item.IdEvent;
        IdCountry = item.IdCountry;
        EventForeignId = item.EventForeignId;
        EventName = item.EventName;
        EventBegin = item.EventBegin;
        EventEnd = item.EventEnd;
        EventDiscipline = item.EventDiscipline;
        EventForm = item.EventForm;
        EventOrganiser = item.EventOrganiser;
        EventPicture = item.EventPicture;
        EventUrl = item.EventUrl;
        EventLocation = item.EventLocation;
        LastModification = item.LastModification;
    }

    /// <summary>
    ///     Constructor with basic data.
    /// </summary>
    /// <param name="idEvent">Event identification, MySQL database.</param>
    /// <param name="eventName">Event name.</param>
    public DbEvent(int idEvent, string eventName)
        : this()
    {
        // Chained to the default constructor, so the event dates still default to the current
        // year.
        IdEvent = idEvent;
        EventName = eventName;
    }

    /// <summary>
    ///     ToString overload, for debugging purposes.
    /// </summary>
    /// <returns>String containing event instance data.</returns>
    public override string ToString()
    {
        // Fields are joined with semicolons and are not escaped, so a name containing a semicolon
        // shifts the columns. IdCountry comes out as 0 when it was never set.
        return $"{IdEvent};{IdCountry};{EventName};{EventBegin};{EventEnd};{EventDiscipline};{EventOrganiser};{EventLocation}";
    }
}
