namespace Melvezo
{
	// 핸들러 우선순위: 낮은 값이 먼저 처리된다. HandlerAttribute의 기본값은 Normal(3000).
	public enum HandlerPriority
	{
		VeryEarly = 1000,
		Early = 2000,
		Normal = 3000,
		Late = 4000,
		VeryLate = 5000,
	}
}
