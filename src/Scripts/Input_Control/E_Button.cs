public enum E_Button
{
	A,
	B,
	X,
	Y,
	LB,
	RB,
	_COUNT,
}
