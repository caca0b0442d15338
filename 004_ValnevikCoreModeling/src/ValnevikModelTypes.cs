using System.Collections.Immutable;
using Valnevik.Core.Modeling.Support;

namespace Valnevik.Core.Modeling;

/// <summary>
/// H 블록 — 계층 트리의 노드를 이루는 핵심 자료형입니다. `CLAUDE.md`
/// (Decision analysis tdp) 의 H 블록 속성 표와 1:1 로 대응됩니다.
/// </summary>
/// <param name="Id">고유 식별자 (`CLAUDE.md` H 블록 `id`).</param>
/// <param name="Name">`name` — 항목/기준 명.</param>
/// <param name="Level">`level` — 트리 깊이. `1`: 카테고리 레벨, `0`: 목표, `-1`: 최종목표.</param>
/// <param name="VerticalPos">`verticalPos` — 동일 레벨 내 표시 순서.</param>
/// <param name="Note">`memo` — 사용자 메모 또는 평가의견 (비계산 전용).</param>
/// <param name="Children">자식 노드 라인 힘줄(Edge) 목록 (`CLAUDE.md` `children`).</param>
/// <param name="ScaleIndex">`scaleIndex` — 평가척도 참조 인덱스. <see langword="null"/> 이면 평가척도 미지정 상태.</param>
/// <param name="ScaleType">`scaleType` — 척도 타입 문자열 식별자 (`basic` / `custom`).</param>
/// <param name="ValueFunction">`valueFunction` — leaf 전용 효용함수 구조체(null 허용).</param>
/// <param name="Question">설문 문장(Xwiz `questionSentence`). 숫자는 리터럴로 보존.</param>
/// <param name="Xid">Xwiz 노드 식별자(`xid`), 브리지 전용.</param>
/// <param name="ParentWeightScalePreset">H 27: 부모별 숨김 소거척도. null이면 기본<see cref="ValnevikParentWeightScalePreset.Definable"/>(현재별 정의가능).</param>
/// <param name="ChildWeightingMode">Xwiz2 비교 방식: 단순비교 raw(기본) 또는 히든 쌍대행렬 비율환산.</param>
/// <param name="ChildPairwiseScaleIndex">단순비교/쌍대행렬 비율환산의 방향별 통합(소분류) 히든 척도.</param>
public sealed record ValnevikHBlock(
    int Id,
    string Name,
    int Level,
    int VerticalPos,
    string? Note = null,
    ImmutableArray<ValnevikChildRef> Children = default,
    int? ScaleIndex = null,
    string? ScaleType = null,
    ValnevikValueFunction? ValueFunction = null,
    string? Question = null,
    string? Xid = null,
    ValnevikParentWeightScalePreset? ParentWeightScalePreset = null,
    ValnevikChildWeightingMode? ChildWeightingMode = null,
    int? ChildPairwiseScaleIndex = null)
{
    /// <summary>자식 노드 배열. `init`-only 그대로 두고 `default`는 빈 배열로 치환한다.</summary>
    public ImmutableArray<ValnevikChildRef> Children { get; init; } =
        Children.IsDefault ? [] : Children;
}

/// <summary>
/// 효용함수 사용자 지정 곡선 좌표점 (`CLAUDE.md` 스키마, `{x, value}`).
/// </summary>
/// <param name="X">X 좌표.</param>
/// <param name="Value">해당 X 좌표에서의 Value 좌표 (<c>[0.0, 1.0]</c>).</param>
public sealed record ValnevikCurvePoint(double X, double Value);

/// <summary>
/// 대안평가 효용함수 — leaf 블록 전용 구조체.
/// </summary>
/// <param name="IsDefined"><see langword="false"/> 이면 <c>U(x) = x</c> 선형 효용 모드.</param>
/// <param name="Slope">초기 기울기 방향성 — 곡선 모양 선택 UI의 최초 선택값.</param>
/// <param name="CurveType">
/// 곡선 모양 타입 번호 (`CLAUDE.md` — 1~8 표준 베지어 곡선, 9 자유형 사용자 지정,
/// 10 자연지수곡선).
/// </param>
/// <param name="CustomPoints">사용자 지정 곡선(type=9) 좌표점. <see cref="IsDefined"/> 이 <see langword="true"/> 일 때만 신뢰된다.</param>
/// <param name="ExpReferenceX">자연지수곡선(type=10) 기준점 X. 곡선은 이 점을 항상 통과한다.</param>
/// <param name="ExpCoefficient">자연지수곡선(type=10) 계수 p 입력값. 비율스케일 원본 그대로 보존한다.</param>
/// <param name="ExpReferenceValue">자연지수곡선(type=10) 기준점 Value (<c>[0.0, 1.0]</c>).</param>
public sealed record ValnevikValueFunction(
    bool IsDefined,
    ValnevikValueSlope Slope,
    int CurveType = 9,
    ImmutableArray<ValnevikCurvePoint> CustomPoints = default,
    double ExpReferenceX = 0.0,
    double ExpCoefficient = 0.0,
    double ExpReferenceValue = 0.0)
{
    /// <summary>사용자 지정 좌표점 배열. <c>init</c>-only 그대로 두고 <c>default</c>는 빈 배열로 치환한다.</summary>
    public ImmutableArray<ValnevikCurvePoint> CustomPoints { get; init; } =
        CustomPoints.IsDefault ? [] : CustomPoints;
}

/// <summary>
/// 부모 블록 내 자식 힘줄 한 개 분량.
/// </summary>
/// <param name="ChildBlockId">자식 블록 Id.</param>
/// <param name="RawWeight">사용자 원본 비교값 자연수 — 사본 보존, 계산에 넣지 않음.</param>
/// <param name="PVector">정규화 고유벡터 값.</param>
/// <param name="PairwiseRow">
/// 쌍대행렬 최초 입력 시 고정된 행(row i)과 열(column j) 스케일 인덱스.
/// 단순비교 자식은 <see langword="null"/>.
/// </param>
public sealed record ValnevikChildRef(
    int ChildBlockId,
    double RawWeight,
    double PVector,
    ImmutableArray<int>? PairwiseRow = null);
