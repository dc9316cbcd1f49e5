/*
 * Wraps a list of participant settings; the list starts out null.
 */
using System.Collections.Generic;

namespace DreadHunger.Models;

public class VoipParticipantList {
    public List<VoipParticipant> VoipParticipants { get; set; }
}
