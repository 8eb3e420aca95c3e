-- Sample take-off rules for sample-model.json, run after ZENRERO.sql: wall area per wall type,
-- and a count of doors.
INSERT INTO Conditions (Components_Id, Conditions_Active, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_Qty, Conditions_Unit, Conditions_ParameterName)
VALUES ((SELECT Components_Id FROM Components WHERE Components_Type = 'Walls'), 1, 'Type = Exterior 2x6', 'EXT-WALL-2X6', 'Exterior wall 2x6', '''Area''', 'SF', 'LEVEL');
INSERT INTO Conditions (Components_Id, Conditions_Active, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_Qty, Conditions_Unit, Conditions_ParameterName)
VALUES ((SELECT Components_Id FROM Components WHERE Components_Type = 'Walls'), 1, 'Type = Interior 2x4', 'INT-WALL-2X4', 'Interior wall 2x4', '''Area''', 'SF', 'LEVEL');
INSERT INTO Conditions (Components_Id, Conditions_Active, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_Qty, Conditions_Unit, Conditions_ParameterName)
VALUES ((SELECT Components_Id FROM Components WHERE Components_Type = 'Doors'), 1, 'Type = 36" x 80"', 'DOOR-3680', 'Door 36 x 80', '1', 'EA', 'LEVEL');
