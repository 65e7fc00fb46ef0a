-- The database "CoreConnection" (MariaDB dialect): its tables and the stored procedures that the
-- library calls. Values are bound as parameters; identifiers taken from input are checked against
-- the tables' columns (spscd_CheckColumn), operators and order directions against fixed lists.

CREATE TABLE Containers (
    IdContainer VARCHAR(50) NOT NULL PRIMARY KEY,
    Name VARCHAR(200),
    CodeName VARCHAR(100) UNIQUE,
    IsDisabled TINYINT(1) NOT NULL DEFAULT 0
);

-- Each property type names the column type that a property of that type gets.
CREATE TABLE PropertyTypes (
    PropertyTypeCode VARCHAR(20) NOT NULL PRIMARY KEY,
    Name VARCHAR(100),
    ColumnType VARCHAR(50) NOT NULL
);

INSERT INTO PropertyTypes (PropertyTypeCode, Name, ColumnType) VALUES
    ('TEXT', 'Texto', 'VARCHAR'),
    ('NUMBER', 'Número entero', 'INT'),
    ('DECIMAL', 'Número decimal', 'DOUBLE'),
    ('DATE', 'Fecha', 'DATETIME'),
    ('BOOL', 'Sí o no', 'TINYINT(1)');

CREATE TABLE PropertyDefinitions (
    IdPropertyDefinition VARCHAR(50) NOT NULL PRIMARY KEY,
    Name VARCHAR(200),
    CodeName VARCHAR(100),
    PropertyTypeCode VARCHAR(20),
    PropertyValueSize INT,
    Regex VARCHAR(500),
    InsertDateTime DATETIME,
    IdUserUpdate VARCHAR(50),
    UpdateDateTime DATETIME,
    IsDisabled TINYINT(1)
);

CREATE TABLE EntityDefinitions (
    IdEntityDefinition VARCHAR(50) NOT NULL PRIMARY KEY,
    IdContainer VARCHAR(50),
    IdPropertyDefinition VARCHAR(50),
    IsRequired TINYINT(1),
    Regex VARCHAR(500),
    IsUnique TINYINT(1),
    IsIndex TINYINT(1),
    `Order` INT,
    SectionCodeName VARCHAR(100),
    InsertDateTime DATETIME,
    IdUserUpdate VARCHAR(50),
    UpdateDateTime DATETIME,
    IsDisabled TINYINT(1)
);

CREATE TABLE Sections (
    CodeName VARCHAR(100) NOT NULL PRIMARY KEY,
    Name VARCHAR(200),
    `Order` INT
);

CREATE TABLE Forms (
    IdForm VARCHAR(50) NOT NULL PRIMARY KEY,
    Name VARCHAR(200),
    CodeName VARCHAR(100)
);

DELIMITER //

-- Containers

CREATE PROCEDURE spscd_Container_SelectAll()
BEGIN
    SELECT IdContainer, Name, CodeName, IsDisabled FROM Containers;
END //

CREATE PROCEDURE spscd_Container_SelectOne(IN pIdContainer VARCHAR(50))
BEGIN
    SELECT IdContainer, Name, CodeName, IsDisabled FROM Containers WHERE IdContainer = pIdContainer;
END //

CREATE PROCEDURE spscd_Container_SelectByCodeName(IN pCodeName VARCHAR(100))
BEGIN
    SELECT IdContainer, Name, CodeName, IsDisabled FROM Containers WHERE CodeName = pCodeName;
END //

CREATE PROCEDURE spscd_Container_InsertOne(IN pIdContainer VARCHAR(50), IN pName VARCHAR(200), IN pCodeName VARCHAR(100))
BEGIN
    INSERT INTO Containers (IdContainer, Name, CodeName) VALUES (pIdContainer, pName, pCodeName);
END //

CREATE PROCEDURE spscd_Container_UpdateOne(IN pIdContainer VARCHAR(50), IN pName VARCHAR(200), IN pIsDisabled TINYINT(1))
BEGIN
    UPDATE Containers SET Name = pName, IsDisabled = pIsDisabled WHERE IdContainer = pIdContainer;
END //

CREATE PROCEDURE spscd_Container_DeleteOne(IN pIdContainer VARCHAR(50))
BEGIN
    DELETE FROM Containers WHERE IdContainer = pIdContainer;
END //
