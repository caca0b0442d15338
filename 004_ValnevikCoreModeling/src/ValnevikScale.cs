using System.Diagnostics.CodeAnalysis;

namespace Valnevik.Core.Modeling;

/// <summary>
/// 평가척도 공통 필드 기반 타입.
/// </summary>
/// <param name="Index">척도 순서 인덱스. <c>required</c>.</param>
/// <param name="Name">척도 이름. <c>{HSN|SN} - {Upper}:{Lower}</c> (`CLAUDE.md` Naming Format). <c>required</c>.</param>
public abstract record ValnevikScale
{
    /// <summary>척도 순서 인덱스.</summary>
    public required int Index { get; init; }

    /// <summary>
    /// 척도 이름 — parser가 저장한 원시값 그대로.
    /// </summary>
    public required string Name { get; init; }
}
