// Stand-in back-end seed: rows that only the public site creates (comments, page feedbacks,
// newsletter subscriptions, poll votes) start from stubs/seed.json, which the host loads. Each
// in-memory service that takes seed rows reads its own section of the file.
using System.Text.Json;

namespace Stubs.Backend;

public interface IStandInSeeded
{
    void Seed(JsonElement seed);
}
