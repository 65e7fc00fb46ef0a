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

-- Helpers

CREATE FUNCTION scd_is_name(pName VARCHAR(128)) RETURNS TINYINT(1) DETERMINISTIC
    RETURN pName REGEXP '^[A-Za-z_][A-Za-z0-9_]*$' //

CREATE FUNCTION scd_xml_text(pText LONGTEXT) RETURNS LONGTEXT DETERMINISTIC
    RETURN REPLACE(REPLACE(REPLACE(pText, '&lt;', '<'), '&gt;', '>'), '&amp;', '&') //

CREATE PROCEDURE spscd_Fail(IN pMessage VARCHAR(500))
BEGIN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = pMessage;
END //

-- Fails unless pTable is a table of this database (and pColumn, when given, one of its columns).
CREATE PROCEDURE spscd_CheckColumn(IN pTable VARCHAR(128), IN pColumn VARCHAR(128))
BEGIN
    IF NOT scd_is_name(IFNULL(pTable, '')) OR NOT scd_is_name(IFNULL(pColumn, 'x')) OR NOT EXISTS (
        SELECT 1 FROM information_schema.COLUMNS
        WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = pTable AND (pColumn IS NULL OR COLUMN_NAME = pColumn)) THEN
        CALL spscd_Fail(CONCAT('Unknown table or column: ', IFNULL(pTable, ''), '.', IFNULL(pColumn, '')));
    END IF;
END //

-- The condition XML (<SCD><column><Operator/><Value/></column>...</SCD>) as " AND t.`column` op value" terms,
-- all of which must hold; each value is read from @scd_condition when the statement runs.
CREATE PROCEDURE spscd_BuildWhere(IN pTable VARCHAR(128), IN pCondition LONGTEXT, OUT pWhere LONGTEXT)
BEGIN
    DECLARE vCount, vIndex, vMatched INT DEFAULT 0;
    DECLARE vOperator VARCHAR(20);
    SET pWhere = '', @scd_condition = pCondition;
    IF IFNULL(pCondition, '') <> '' THEN
        FOR c IN (SELECT COLUMN_NAME AS Name FROM information_schema.COLUMNS
                  WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = pTable AND scd_is_name(COLUMN_NAME)) DO
            SET vCount = ExtractValue(pCondition, CONCAT('count(/SCD/', c.Name, ')')), vIndex = 1;
            WHILE vIndex <= vCount DO
                SET vOperator = UPPER(scd_xml_text(ExtractValue(pCondition, CONCAT('/SCD/', c.Name, '[', vIndex, ']/Operator'))));
                IF vOperator NOT IN ('=', '<>', '!=', '<', '>', '<=', '>=', 'LIKE', 'NOT LIKE') THEN
                    CALL spscd_Fail(CONCAT('Unknown operator: ', vOperator));
                END IF;
                SET pWhere = CONCAT(pWhere, ' AND t.`', c.Name, '` ', vOperator,
                    ' scd_xml_text(ExtractValue(@scd_condition, ''/SCD/', c.Name, '[', vIndex, ']/Value''))');
                SET vIndex = vIndex + 1, vMatched = vMatched + 1;
            END WHILE;
        END FOR;
        IF vMatched <> IFNULL(ExtractValue(pCondition, 'count(/SCD/*)'), -1) THEN
            CALL spscd_Fail('The condition names a column that the table does not have.');
        END IF;
    END IF;
END //

-- The joins XML (<SCD><joined container><column here>column there</column here>...</joined container></SCD>)
-- as the FROM clause "`table` t JOIN `joined` j1 ON t.`a` = j1.`b` ..." and the joined columns ", j1.*".
CREATE PROCEDURE spscd_BuildJoins(IN pTable VARCHAR(128), IN pJoins LONGTEXT, OUT pFrom LONGTEXT, OUT pColumns LONGTEXT)
BEGIN
    DECLARE vJoined, vMatched INT DEFAULT 0;
    DECLARE vOn LONGTEXT;
    DECLARE vThere VARCHAR(128);
    SET pFrom = CONCAT('`', pTable, '` t'), pColumns = '';
    IF IFNULL(pJoins, '') <> '' THEN
        FOR j IN (SELECT CodeName FROM Containers WHERE scd_is_name(CodeName)) DO
            IF ExtractValue(pJoins, CONCAT('count(/SCD/', j.CodeName, ')')) > 0 THEN
                SET vJoined = vJoined + 1, vMatched = 0, vOn = '';
                FOR c IN (SELECT COLUMN_NAME AS Name FROM information_schema.COLUMNS
                          WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = pTable AND scd_is_name(COLUMN_NAME)) DO
                    IF ExtractValue(pJoins, CONCAT('count(/SCD/', j.CodeName, '/', c.Name, ')')) > 0 THEN
                        SET vThere = scd_xml_text(ExtractValue(pJoins, CONCAT('/SCD/', j.CodeName, '/', c.Name)));
                        CALL spscd_CheckColumn(j.CodeName, vThere);
                        SET vOn = CONCAT(vOn, IF(vOn = '', '', ' AND '), 't.`', c.Name, '` = j', vJoined, '.`', vThere, '`');
                        SET vMatched = vMatched + 1;
                    END IF;
                END FOR;
                IF vMatched = 0 OR vMatched <> ExtractValue(pJoins, CONCAT('count(/SCD/', j.CodeName, '/*)')) THEN
                    CALL spscd_Fail(CONCAT('The join to ', j.CodeName, ' names a column that the table does not have.'));
                END IF;
                SET pFrom = CONCAT(pFrom, ' JOIN `', j.CodeName, '` j', vJoined, ' ON ', vOn);
                SET pColumns = CONCAT(pColumns, ', j', vJoined, '.*');
            END IF;
        END FOR;
        IF vJoined <> IFNULL(ExtractValue(pJoins, 'count(/SCD/*)'), -1) THEN
            CALL spscd_Fail('The joins name a container that does not exist.');
        END IF;
    END IF;
END //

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

-- Container data: per container, table `<CodeName>` and its history table `ht<CodeName>`

-- Makes `<CodeName>` with key IdEntity and one column per enabled entity definition of the container,
-- and `ht<CodeName>` with the columns that spscd_Container_InsertHistory writes.
CREATE PROCEDURE spscd_CreateTableContainers(IN pCodeName VARCHAR(100))
BEGIN
    DECLARE vColumns LONGTEXT DEFAULT '';
    IF NOT scd_is_name(IFNULL(pCodeName, '')) OR NOT EXISTS (SELECT 1 FROM Containers WHERE CodeName = pCodeName) THEN
        CALL spscd_Fail(CONCAT('Unknown container: ', IFNULL(pCodeName, '')));
    END IF;
    FOR d IN (SELECT pd.CodeName, pt.ColumnType, pd.PropertyValueSize, ed.IsUnique, ed.IsIndex
              FROM Containers c
                  JOIN EntityDefinitions ed ON ed.IdContainer = c.IdContainer
                  JOIN PropertyDefinitions pd ON pd.IdPropertyDefinition = ed.IdPropertyDefinition
                  JOIN PropertyTypes pt ON pt.PropertyTypeCode = pd.PropertyTypeCode
              WHERE c.CodeName = pCodeName AND NOT IFNULL(ed.IsDisabled, 0)
              ORDER BY ed.`Order`) DO
        IF NOT scd_is_name(d.CodeName) THEN
            CALL spscd_Fail(CONCAT('Not a column name: ', d.CodeName));
        END IF;
        SET vColumns = CONCAT(vColumns, ', `', d.CodeName, '` ',
            IF(d.ColumnType = 'VARCHAR', CONCAT('VARCHAR(', IFNULL(d.PropertyValueSize, 255), ')'), d.ColumnType),
            IF(d.IsUnique, CONCAT(', UNIQUE KEY (`', d.CodeName, '`)'), ''),
            IF(d.IsIndex, CONCAT(', KEY (`', d.CodeName, '`)'), ''));
    END FOR;
    EXECUTE IMMEDIATE CONCAT('CREATE TABLE `', pCodeName, '` (IdEntity VARCHAR(50) NOT NULL PRIMARY KEY', vColumns, ')');
    EXECUTE IMMEDIATE CONCAT('CREATE TABLE `ht', pCodeName, '` (IdHistory INT AUTO_INCREMENT PRIMARY KEY, ',
        'IdEntity VARCHAR(50), IdContainer VARCHAR(50), FieldName VARCHAR(100), LastValue TEXT, LastValueName TEXT, ',
        'NewValue TEXT, NewValueName TEXT, `Date` DATETIME, Comments TEXT, IdDestination INT, IdUser VARCHAR(50))');
END //

-- Makes the entity's row in `<ContainerCodeName>` when it is not there.
CREATE PROCEDURE spscd_MaterializeEntities(IN pContainerCodeName VARCHAR(100), IN pIdEntity VARCHAR(50))
BEGIN
    CALL spscd_CheckColumn(pContainerCodeName, 'IdEntity');
    EXECUTE IMMEDIATE CONCAT('INSERT IGNORE INTO `', pContainerCodeName, '` (IdEntity) VALUES (?)') USING pIdEntity;
END //

CREATE PROCEDURE spscd_Container_InsertHistory(IN pContainerCodeName VARCHAR(100), IN pIdEntity VARCHAR(50),
    IN pIdContainer VARCHAR(50), IN pFieldName VARCHAR(100), IN pLastValue TEXT, IN pLastValueName TEXT,
    IN pNewValue TEXT, IN pNewValueName TEXT, IN pDate DATETIME, IN pComments TEXT, IN pIdDestination INT,
    IN pIdUser VARCHAR(50))
BEGIN
    CALL spscd_CheckColumn(CONCAT('ht', pContainerCodeName), 'IdHistory');
    EXECUTE IMMEDIATE CONCAT('INSERT INTO `ht', pContainerCodeName, '` (IdEntity, IdContainer, FieldName, LastValue, ',
        'LastValueName, NewValue, NewValueName, `Date`, Comments, IdDestination, IdUser) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)')
        USING pIdEntity, pIdContainer, pFieldName, pLastValue, pLastValueName, pNewValue, pNewValueName, pDate, pComments,
            pIdDestination, pIdUser;
END //

-- Sets FieldName of the entity's row to ToValue and writes the change into the history table.
CREATE PROCEDURE spscd_Change_Status_Fields_ht(IN pContainerCodeName VARCHAR(100), IN pFieldName VARCHAR(100),
    IN pToValue TEXT, IN pIdEntity VARCHAR(50), IN pIdUserUpdate VARCHAR(50), IN pComments TEXT, IN pIdDestination INT)
BEGIN
    CALL spscd_CheckColumn(pContainerCodeName, pFieldName);
    SET @scd_last = NULL;
    EXECUTE IMMEDIATE CONCAT('SELECT `', pFieldName, '` INTO @scd_last FROM `', pContainerCodeName, '` WHERE IdEntity = ?') USING pIdEntity;
    EXECUTE IMMEDIATE CONCAT('UPDATE `', pContainerCodeName, '` SET `', pFieldName, '` = ? WHERE IdEntity = ?') USING pToValue, pIdEntity;
    CALL spscd_Container_InsertHistory(pContainerCodeName, pIdEntity,
        (SELECT IdContainer FROM Containers WHERE CodeName = pContainerCodeName), pFieldName, @scd_last, NULL,
        pToValue, NULL, NOW(), pComments, pIdDestination, pIdUserUpdate);
END //

-- The history of the container RLSReport for one entity, oldest first.
CREATE PROCEDURE spscd_htRLSReport_SelectByReport(IN pIdReport VARCHAR(50))
BEGIN
    SELECT * FROM htRLSReport WHERE IdEntity = pIdReport ORDER BY `Date`, IdHistory;
END //

-- The container's columns, from its enabled entity definitions and their property definitions, in Order.
CREATE PROCEDURE spscd_Select_Columns(IN pCodeContainer VARCHAR(100))
BEGIN
    SELECT pd.CodeName, pd.Name, pd.PropertyTypeCode, pd.PropertyValueSize, ed.IsRequired, ed.`Order`
    FROM Containers c
        JOIN EntityDefinitions ed ON ed.IdContainer = c.IdContainer
        JOIN PropertyDefinitions pd ON pd.IdPropertyDefinition = ed.IdPropertyDefinition
    WHERE c.CodeName = pCodeContainer AND NOT IFNULL(ed.IsDisabled, 0)
    ORDER BY ed.`Order`;
END //

-- The container's rows that meet the condition XML.
CREATE PROCEDURE spscd_FindDataTableFromXMLFiltered(IN pContainerCodeName VARCHAR(100), IN pCondition LONGTEXT)
BEGIN
    DECLARE vWhere LONGTEXT;
    CALL spscd_CheckColumn(pContainerCodeName, NULL);
    CALL spscd_BuildWhere(pContainerCodeName, pCondition, vWhere);
    EXECUTE IMMEDIATE CONCAT('SELECT t.* FROM `', pContainerCodeName, '` t WHERE 1 = 1', vWhere);
END //

-- A DataTables page of `<CodeName>` (or of the table that DataSource names): the rows that match Search
-- (LIKE on any column), the condition and the joins, ordered by orderby orderdir, lenght rows from start;
-- then draw, recordsTotal and recordsFiltered. IncludeBKP is taken and not used: no backup rows are written.
CREATE PROCEDURE spscd_Select_Data_Paginated_Where_JOIN_V2(IN draw INT, IN start INT, IN lenght INT,
    IN orderdir VARCHAR(10), IN orderby VARCHAR(128), IN Search VARCHAR(4000), IN ErrorCode VARCHAR(100),
    IN DataSource VARCHAR(128), IN CodeName VARCHAR(128), IN IncludeBKP TINYINT(1), IN `Condition` LONGTEXT,
    IN ContainerJoins LONGTEXT)
BEGIN
    DECLARE vTable VARCHAR(128) DEFAULT IFNULL(NULLIF(DataSource, ''), CodeName);
    DECLARE vFrom, vColumns, vWhere LONGTEXT;
    DECLARE vOrder VARCHAR(140) DEFAULT '1';
    CALL spscd_CheckColumn(vTable, NULL);
    IF IFNULL(orderdir, '') NOT IN ('', 'ASC', 'DESC') THEN
        CALL spscd_Fail(CONCAT('Unknown order direction: ', orderdir));
    END IF;
    IF IFNULL(orderby, '') <> '' THEN
        CALL spscd_CheckColumn(vTable, orderby);
        SET vOrder = CONCAT('t.`', orderby, '`');
    END IF;
    CALL spscd_BuildJoins(vTable, ContainerJoins, vFrom, vColumns);
    CALL spscd_BuildWhere(vTable, `Condition`, vWhere);
    IF IFNULL(Search, '') <> '' THEN
        SET @scd_search = CONCAT('%', Search, '%');
        SET vWhere = CONCAT(vWhere, ' AND (1 = 0');
        FOR c IN (SELECT COLUMN_NAME AS Name FROM information_schema.COLUMNS
                  WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = vTable AND scd_is_name(COLUMN_NAME)) DO
            SET vWhere = CONCAT(vWhere, ' OR t.`', c.Name, '` LIKE @scd_search');
        END FOR;
        SET vWhere = CONCAT(vWhere, ')');
    END IF;
    EXECUTE IMMEDIATE CONCAT('SELECT t.*', vColumns, ' FROM ', vFrom, ' WHERE 1 = 1', vWhere,
        ' ORDER BY ', vOrder, ' ', IFNULL(NULLIF(orderdir, ''), 'ASC'), ' LIMIT ? OFFSET ?') USING lenght, start;
    EXECUTE IMMEDIATE CONCAT('SELECT COUNT(*) INTO @scd_total FROM `', vTable, '`');
    EXECUTE IMMEDIATE CONCAT('SELECT COUNT(*) INTO @scd_filtered FROM ', vFrom, ' WHERE 1 = 1', vWhere);
    SELECT draw, @scd_total AS recordsTotal, @scd_filtered AS recordsFiltered;
END //

CREATE PROCEDURE spscd_Select_Data_Paginated_Where_JOIN(IN draw INT, IN start INT, IN lenght INT,
    IN orderdir VARCHAR(10), IN orderby VARCHAR(128), IN Search VARCHAR(4000), IN ErrorCode VARCHAR(100),
    IN DataSource VARCHAR(128), IN CodeName VARCHAR(128), IN IncludeBKP TINYINT(1), IN `Condition` LONGTEXT,
    IN ContainerJoins LONGTEXT)
BEGIN
    CALL spscd_Select_Data_Paginated_Where_JOIN_V2(draw, start, lenght, orderdir, orderby, Search, ErrorCode,
        DataSource, CodeName, IncludeBKP, `Condition`, ContainerJoins);
END //

CREATE PROCEDURE spscd_Select_Data_Paginated_Where(IN draw INT, IN start INT, IN lenght INT,
    IN orderdir VARCHAR(10), IN orderby VARCHAR(128), IN Search VARCHAR(4000), IN ErrorCode VARCHAR(100),
    IN DataSource VARCHAR(128), IN CodeName VARCHAR(128), IN IncludeBKP TINYINT(1), IN `Condition` LONGTEXT)
BEGIN
    CALL spscd_Select_Data_Paginated_Where_JOIN_V2(draw, start, lenght, orderdir, orderby, Search, ErrorCode,
        DataSource, CodeName, IncludeBKP, `Condition`, NULL);
END //

CREATE PROCEDURE spscd_Select_Data_Paginated(IN draw INT, IN start INT, IN lenght INT,
    IN orderdir VARCHAR(10), IN orderby VARCHAR(128), IN Search VARCHAR(4000), IN ErrorCode VARCHAR(100),
    IN DataSource VARCHAR(128), IN CodeName VARCHAR(128), IN IncludeBKP TINYINT(1))
BEGIN
    CALL spscd_Select_Data_Paginated_Where_JOIN_V2(draw, start, lenght, orderdir, orderby, Search, ErrorCode,
        DataSource, CodeName, IncludeBKP, NULL, NULL);
END //
