; a 20 mm square, two layers, on the built-in machine
G21 ; millimetres
G90 ; absolute positions
M82 ; absolute extrusion
M104 S220 T0 ; heat the extruder
M140 S60 ; heat the platform
G28 ; home X Y Z
G92 X0 Y0 Z0 E0
M109 S220 T0 ; wait for the extruder
M106 ; part fan on
G1 Z0.3 F1200
G1 X40 Y40 F6000 ; travel to the square
; layer 1
G1 X60 Y40 E1.0 F1800
G1 X60 Y60 E2.0
G1 X40 Y60 E3.0
G1 X40 Y40 E4.0
G1 X41 Y41 F3000
G1 X59 Y41 E4.9 F1800
G1 X59 Y59 E5.8
G1 X41 Y59 E6.7
G1 X41 Y41 E7.6
; layer 2
G1 Z0.6 F1200
G1 X60 Y40 E8.6 F1800
G1 X60 Y60 E9.6
G1 X40 Y60 E10.6
G1 X40 Y40 E11.6
G92 E0 ; reset the extruder
G1 E-1.0 F2400 ; retract
G4 P500 ; dwell half a second
; end
M107 ; fan off
M104 S0 T0 ; extruder off
M140 S0 ; platform off
G91
G1 Z10 F1200 ; lift
G90
G28 X Y ; home X and Y
M18 ; drives off
