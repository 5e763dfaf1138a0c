/*
 * Holds Argon2 hashing settings; Default uses 65536 KB of memory, three iterations and a
 * parallelism of one.
 */
namespace RenlaRa.Application.Common.Interfaces;

public sealed record Argon2Parameters(int MemoryKb, int Iterations, int Parallelism)
{
    public static Argon2Parameters Default => new(MemoryKb: 65536, Iterations: 3, Parallelism: 1);
}
