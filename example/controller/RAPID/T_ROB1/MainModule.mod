%%%
  VERSION:1
  LANGUAGE:ENGLISH
%%%

MODULE MainModule
	! Picks a part and places it on the conveyor.
	CONST robtarget pHome := [[500,0,600],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];
	CONST robtarget pPick := [[600,200,300],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];
	PERS num nCycles := 0;

	PROC main()
		MoveJ pHome, v1000, z50, tool0;
		WHILE nCycles < 10 DO
			PickPart;
			nCycles := nCycles + 1;
		ENDWHILE
		TPWrite "Done";
	ENDPROC

	PROC PickPart()
		MoveL Offs(pPick, 0, 0, 100), v500, z10, tool0;
		MoveL pPick, v100, fine, tool0;
		WaitTime 0.5;
		! Place on the conveyor.
		MoveL [[800,-300,400],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]], v500, z10, tool0;
		MoveJ pHome, v1000, z50, tool0;
	ENDPROC
ENDMODULE
