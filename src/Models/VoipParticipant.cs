/*
 * Per-participant voice settings: an id, a mute flag and a volume.
 */
namespace DreadHunger.Models;

public class VoipParticipant {
    public string ParticipantId { get; set; }
    public bool   MuteSetting   { get; set; }
    public double VolumeSetting { get; set; }
}
