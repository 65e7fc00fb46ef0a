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

-- Property types

CREATE PROCEDURE spscd_PropertyType_SelectAll()
BEGIN
    SELECT PropertyTypeCode, Name, ColumnType FROM PropertyTypes;
END //

CREATE PROCEDURE spscd_PropertyType_SelectOne(IN pPropertyTypeCode VARCHAR(20))
BEGIN
    SELECT PropertyTypeCode, Name, ColumnType FROM PropertyTypes WHERE PropertyTypeCode = pPropertyTypeCode;
END //

-- Property definitions

CREATE PROCEDURE spscd_PropertyDefinition_SelectAll()
BEGIN
    SELECT * FROM PropertyDefinitions;
END //

CREATE PROCEDURE spscd_PropertyDefinition_SelectOne(IN pIdPropertyDefinition VARCHAR(50))
BEGIN
    SELECT * FROM PropertyDefinitions WHERE IdPropertyDefinition = pIdPropertyDefinition;
END //

CREATE PROCEDURE spscd_PropertyDefinition_SelectByContainerName(IN pContainerName VARCHAR(200))
BEGIN
    SELECT pd.* FROM PropertyDefinitions pd
        JOIN EntityDefinitions ed ON ed.IdPropertyDefinition = pd.IdPropertyDefinition
        JOIN Containers c ON c.IdContainer = ed.IdContainer
    WHERE c.Name = pContainerName
    ORDER BY ed.`Order`;
END //

CREATE PROCEDURE spscd_PropertyDefinition_InsertOne(IN pIdPropertyDefinition VARCHAR(50), IN pName VARCHAR(200),
    IN pCodeName VARCHAR(100), IN pPropertyTypeCode VARCHAR(20), IN pPropertyValueSize INT, IN pRegex VARCHAR(500),
    IN pInsertDateTime DATETIME, IN pIdUserUpdate VARCHAR(50), IN pUpdateDateTime DATETIME, IN pIsDisabled TINYINT(1))
BEGIN
    INSERT INTO PropertyDefinitions (IdPropertyDefinition, Name, CodeName, PropertyTypeCode, PropertyValueSize, Regex,
        InsertDateTime, IdUserUpdate, UpdateDateTime, IsDisabled)
    VALUES (pIdPropertyDefinition, pName, pCodeName, pPropertyTypeCode, pPropertyValueSize, pRegex,
        pInsertDateTime, pIdUserUpdate, pUpdateDateTime, pIsDisabled);
END //

CREATE PROCEDURE spscd_PropertyDefinition_UpdateOne(IN pIdPropertyDefinition VARCHAR(50), IN pName VARCHAR(200),
    IN pCodeName VARCHAR(100), IN pPropertyTypeCode VARCHAR(20), IN pPropertyValueSize INT, IN pRegex VARCHAR(500),
    IN pIdUserUpdate VARCHAR(50), IN pUpdateDateTime DATETIME, IN pIsDisabled TINYINT(1))
BEGIN
    UPDATE PropertyDefinitions SET Name = pName, CodeName = pCodeName, PropertyTypeCode = pPropertyTypeCode,
        PropertyValueSize = pPropertyValueSize, Regex = pRegex, IdUserUpdate = pIdUserUpdate,
        UpdateDateTime = pUpdateDateTime, IsDisabled = pIsDisabled
    WHERE IdPropertyDefinition = pIdPropertyDefinition;
END //

CREATE PROCEDURE spscd_PropertyDefinition_ChangeStatus(IN pIdPropertyDefinition VARCHAR(50), IN pIsDisabled TINYINT(1))
BEGIN
    UPDATE PropertyDefinitions SET IsDisabled = pIsDisabled WHERE IdPropertyDefinition = pIdPropertyDefinition;
END //

CREATE PROCEDURE spscd_PropertyDefinition_DeleteOne(IN pIdPropertyDefinition VARCHAR(50))
BEGIN
    DELETE FROM PropertyDefinitions WHERE IdPropertyDefinition = pIdPropertyDefinition;
END //

-- Entity definitions

CREATE PROCEDURE spscd_EntityDefinition_SelectAll()
BEGIN
    SELECT * FROM EntityDefinitions;
END //

CREATE PROCEDURE spscd_EntityDefinition_SelectOne(IN pIdEntityDefinition VARCHAR(50))
BEGIN
    SELECT * FROM EntityDefinitions WHERE IdEntityDefinition = pIdEntityDefinition;
END //

CREATE PROCEDURE spscd_EntityDefinition_SelectByIdContainer(IN pIdContainer VARCHAR(50))
BEGIN
    SELECT * FROM EntityDefinitions WHERE IdContainer = pIdContainer ORDER BY `Order`;
END //

CREATE PROCEDURE spscd_EntityDefinition_Insert(IN pIdContainer VARCHAR(50), IN pIdPropertyDefinition VARCHAR(50),
    IN pIsRequired TINYINT(1), IN pRegex VARCHAR(500), IN pIsUnique TINYINT(1), IN pIsIndex TINYINT(1), IN pOrder INT,
    IN pSectionCodeName VARCHAR(100), IN pInsertDateTime DATETIME, IN pIdUserUpdate VARCHAR(50),
    IN pUpdateDateTime DATETIME, IN pIsDisabled TINYINT(1))
BEGIN
    CALL spscd_EntityDefinition_UpdateOne_Or_Insert(UUID(), pIdContainer, pIdPropertyDefinition, pIsRequired, pRegex,
        pIsUnique, pIsIndex, pOrder, pSectionCodeName, pInsertDateTime, pIdUserUpdate, pUpdateDateTime, pIsDisabled);
END //

CREATE PROCEDURE spscd_EntityDefinition_UpdateOne_Or_Insert(IN pIdEntityDefinition VARCHAR(50), IN pIdContainer VARCHAR(50),
    IN pIdPropertyDefinition VARCHAR(50), IN pIsRequired TINYINT(1), IN pRegex VARCHAR(500), IN pIsUnique TINYINT(1),
    IN pIsIndex TINYINT(1), IN pOrder INT, IN pSectionCodeName VARCHAR(100), IN pInsertDateTime DATETIME,
    IN pIdUserUpdate VARCHAR(50), IN pUpdateDateTime DATETIME, IN pIsDisabled TINYINT(1))
BEGIN
    INSERT INTO EntityDefinitions (IdEntityDefinition, IdContainer, IdPropertyDefinition, IsRequired, Regex, IsUnique,
        IsIndex, `Order`, SectionCodeName, InsertDateTime, IdUserUpdate, UpdateDateTime, IsDisabled)
    VALUES (pIdEntityDefinition, pIdContainer, pIdPropertyDefinition, pIsRequired, pRegex, pIsUnique,
        pIsIndex, pOrder, pSectionCodeName, pInsertDateTime, pIdUserUpdate, pUpdateDateTime, pIsDisabled)
    ON DUPLICATE KEY UPDATE IdContainer = pIdContainer, IdPropertyDefinition = pIdPropertyDefinition,
        IsRequired = pIsRequired, Regex = pRegex, IsUnique = pIsUnique, IsIndex = pIsIndex, `Order` = pOrder,
        SectionCodeName = pSectionCodeName, IdUserUpdate = pIdUserUpdate, UpdateDateTime = pUpdateDateTime,
        IsDisabled = pIsDisabled;
END //

CREATE PROCEDURE spscd_EntityDefinition_DeleteOne(IN pIdEntityDefinition VARCHAR(50))
BEGIN
    DELETE FROM EntityDefinitions WHERE IdEntityDefinition = pIdEntityDefinition;
END //

-- pIdsEntityDefinition: the comma-separated ids that stay; the container's other definitions go.
CREATE PROCEDURE spscd_EntityDefinition_DeleteNotUpdated(IN pIdContainer VARCHAR(50), IN pIdsEntityDefinition TEXT)
BEGIN
    DELETE FROM EntityDefinitions
    WHERE IdContainer = pIdContainer AND FIND_IN_SET(IdEntityDefinition, REPLACE(IFNULL(pIdsEntityDefinition, ''), ' ', '')) = 0;
END //

-- Sections and forms

CREATE PROCEDURE spscd_Section_SelectAll()
BEGIN
    SELECT CodeName, Name, `Order` FROM Sections ORDER BY `Order`;
END //

CREATE PROCEDURE spscd_Form_SelectAll()
BEGIN
    SELECT IdForm, Name, CodeName FROM Forms;
END //
