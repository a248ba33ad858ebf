-- Stand-in for the 10.x ERP database: the tables and columns that BPMsScript maps, typed as close
-- to SQL Server's as MariaDB allows (bit as boolean, Guids as char(36), rowversions
-- as varbinary).
CREATE DATABASE IF NOT EXISTS Ice;

CREATE TABLE IF NOT EXISTS Ice.BpDirective (
    Source varchar(8) NOT NULL,
    BpMethodCode varchar(200) NOT NULL,
    DirectiveType int NULL,
    Name varchar(200) NOT NULL,
    Body longtext NULL,
    DirectiveID char(36) NOT NULL DEFAULT (uuid()),
    `Order` int NOT NULL DEFAULT 0,
    Company varchar(8) NOT NULL DEFAULT '',
    DirectiveGroup varchar(200) NOT NULL DEFAULT '',
    IsEnabled boolean NOT NULL DEFAULT 1,
    IsUpToDate boolean NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS Ice.BpDirectiveType (
    Source varchar(8) NOT NULL,
    DirectiveType int NOT NULL,
    Name varchar(50) NOT NULL,
    PRIMARY KEY (Source, DirectiveType)
);

CREATE TABLE IF NOT EXISTS Ice.IPForm (
    FormId varchar(50) NOT NULL PRIMARY KEY,
    FormTitle varchar(200) NULL,
    FormText longtext NULL,
    SysRowID char(36) NOT NULL DEFAULT (uuid()),
    SysRevID varbinary(8) NULL
);

CREATE TABLE IF NOT EXISTS Ice.IPFormCtrl (
    ControlId varchar(50) NOT NULL,
    FormId varchar(50) NOT NULL,
    DataSource varchar(200) NULL,
    ControlLabel varchar(200) NULL,
    ControlFormat varchar(50) NULL,
    Mandatory boolean NOT NULL DEFAULT 0,
    DefaultValue varchar(200) NULL,
    DisplayOrder int NOT NULL DEFAULT 0,
    ControlType varchar(50) NULL,
    SysRowID char(36) NOT NULL DEFAULT (uuid()),
    SysRevID varbinary(8) NULL,
    PRIMARY KEY (FormId, ControlId)
);
