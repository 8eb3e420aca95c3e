-- Take-off rules for sample-model.json, run after ZENRERO.sql: wall area per wall type and a
-- count of doors. Name and description are templates: quoted text, joined with " & ".
INSERT INTO Conditions (Components_Id, Conditions_Active, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_Qty, Conditions_Unit)
VALUES ((SELECT Components_Id FROM Components WHERE Components_Type = 'Walls'), 1, 'Type = Exterior 2x6', '"EXT-WALL-2X6"', '"Exterior wall 2x6"', '''Area''', 'SF');
INSERT INTO Conditions (Components_Id, Conditions_Active, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_Qty, Conditions_Unit)
VALUES ((SELECT Components_Id FROM Components WHERE Components_Type = 'Walls'), 1, 'Type = Interior 2x4', '"INT-WALL-2X4"', '"Interior wall 2x4"', '''Area''', 'SF');
INSERT INTO Conditions (Components_Id, Conditions_Active, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_Qty, Conditions_Unit)
VALUES ((SELECT Components_Id FROM Components WHERE Components_Type = 'Doors'), 1, 'Type = Single 36x80', '"DOOR-3680"', '"Door 36 x 80"', '1', 'EA');
